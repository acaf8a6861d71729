namespace ZenvoVo.Core.Logging;

/// <summary>
/// Logger of one class. Messages are templates: <c>{Name}</c> and <c>{0}</c> holes are filled from
/// the arguments in order.
/// </summary>
public interface ILog
{
    void Trace(string message, params object[] args);
    void Debug(string message, params object[] args);
    void Info(string message, params object[] args);
    void Warn(string message, params object[] args);
    void Error(string message, params object[] args);
    void Error(Exception exception, string message, params object[] args);
    void ErrorException(string message, Exception exception);
}
