using System.Diagnostics;
using System.Runtime.CompilerServices;
using NLog;

namespace ZenvoVo.Core.Logging;

/// <summary>
/// Hands out loggers that write through NLog, named after the class they log for.
/// </summary>
public static class LogProvider
{
    public static ILog For<T>() => new NLogLog(LogManager.GetLogger(typeof(T).FullName ?? typeof(T).Name));

    /// <summary>
    /// Logger named after the class whose code calls this method.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ILog GetCurrentClassLogger()
    {
        var type = new StackFrame(1, false).GetMethod()?.DeclaringType;
        return new NLogLog(LogManager.GetLogger(type?.FullName ?? "ZenvoVo"));
    }

    private sealed class NLogLog(Logger logger) : ILog
    {
        public void Trace(string message, params object[] args) => logger.Trace(message, args);
        public void Debug(string message, params object[] args) => logger.Debug(message, args);
        public void Info(string message, params object[] args) => logger.Info(message, args);
        public void Warn(string message, params object[] args) => logger.Warn(message, args);
        public void Error(string message, params object[] args) => logger.Error(message, args);
        public void Error(Exception exception, string message, params object[] args) => logger.Error(exception, message, args);
        public void ErrorException(string message, Exception exception) => logger.Error(exception, message);
    }
}
