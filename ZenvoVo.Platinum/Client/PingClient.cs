/*
 * Pings the firmware and returns its FirmwareInfo. It builds a PingApp from the inherited Device,
 * Sync, Timeout and Retries, and the base executor runs it.
 */
using System.Threading.Tasks;
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum.Client.UsbApp;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client;

internal class PingClient : BaseBulkClient
{
    private static readonly ILog Logger = LogProvider.For<PingClient>();

    public PingClient(IPlatinumBulkDevice device, AsyncLock asyncLock) : base(device, asyncLock)
    {
        // Each client logs its name and device id at debug level when it is created.
        Logger.Debug("Created new {Name} client: {Id}", nameof(PingClient), device.DeviceId);
    }

    public Task<FirmwareInfo> PingFirmwareInfoAsync()
    {
        var app = new PingApp(Device, Sync, Timeout, Retries);
        return ExecuteAsync(app);
    }
}
