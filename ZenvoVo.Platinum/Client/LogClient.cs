/*
 * Fetches device log data in two steps. GetLogEntry returns a LogEntry, and ReadLogEntryMessage
 * takes such an entry to read its message. Each step builds an app object from the inherited
 * Device, Sync, Timeout and Retries and runs it through the base executor.
 */
using System.Threading.Tasks;
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum.Client.UsbApp;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client;

internal class LogClient : BaseBulkClient
{
    private static readonly ILog Logger = LogProvider.For<LogClient>();

    public LogClient(IPlatinumBulkDevice device, AsyncLock asyncLock) : base(device, asyncLock)
    {
        Logger.Debug("Created new {Name} client: {Id}", nameof(LogClient), device.DeviceId);
    }

    public Task<LogEntry> GetLogEntry()
    {
        var app = new GetLogEntryApp(Device, Sync, Timeout, Retries);
        return ExecuteAsync(app);
    }

    public Task<LogEntryMessage> ReadLogEntryMessage(LogEntry logEntry)
    {
        // The given entry is passed unchanged as the last constructor argument.
        var app = new GetLogEntryMessageApp(Device, Sync, Timeout, Retries, logEntry);
        return ExecuteAsync(app);
    }
}
