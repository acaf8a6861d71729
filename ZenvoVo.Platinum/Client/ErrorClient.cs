/*
 * Reads error records from the bulk device. One call gets the error count as an unsigned 16-bit
 * value. Another gets one report by index. Each call builds an app object from the inherited
 * Device, Sync, Timeout and Retries and runs it through a base-class execute method.
 */
using System.Threading;
using System.Threading.Tasks;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum.Client.UsbApp;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client;

internal class ErrorClient : BaseBulkClient
{
    private static readonly ILog Logger = LogProvider.For<ErrorClient>();

    public ErrorClient(IPlatinumBulkDevice device, AsyncLock asyncLock) : base(device, asyncLock)
    {
        Logger.Debug("Created new {Name} client: {Id}", nameof(ErrorClient), device.DeviceId);
    }

    public Task<ushort> GetErrorCount()
    {
        var app = new ErrorGetCount(Device, Sync, Timeout, Retries);
        return ExecuteUnwrappedAsync<PacketedShort, ushort>(app, 0);
    }

    public Task<ErrorReport> ReadErrorReport(int index)
    {
        // The index is forwarded unchecked as the third constructor argument, ahead of Timeout and
        // Retries.
        var app = new ErrorReadReport(Device, Sync, index, Timeout, Retries);
        return ExecuteAsync(app);
    }
}
