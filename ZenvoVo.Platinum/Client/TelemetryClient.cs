using System.Threading.Tasks;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum.Client.UsbApp;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client;

/// <summary>
/// Reads and clears telemetry counters through the shared lock passed to the base class.
/// </summary>
internal class TelemetryClient : BaseBulkClient
{
    private static readonly ILog Logger = LogProvider.For<TelemetryClient>();

    public TelemetryClient(IPlatinumBulkDevice device, AsyncLock asyncLock)
        : base(device, asyncLock)
    {
        Logger.Debug("Created new {Name} client: {Id}", "TelemetryClient", device.DeviceId);
    }

    /// <summary>
    ///     Reads the set of telemetry data from the device.
    /// </summary>
    /// <returns>Set of telemetry data</returns>
    public Task<TelemetryReport> ReadTelemetry()
    {
        var app = new TelReadAll(Device, Sync, Timeout, Retries);
        return ExecuteAsync(app);
    }

    /// <summary>
    ///     Clears all counters reported by ReadTelemetry.
    /// </summary>
    /// <returns>The response from the device</returns>
    public Task<ReturnCode> ClearAcceptanceDataTelemetry()
    {
        var app = new TelClearAll(Device, Sync, Timeout, Retries);
        return ExecuteUnwrappedAsync(app, ReturnCode.ExceptionRaised);
    }

    /// <summary>
    /// Failure maps to ExceptionRaised, the same code used for a raised exception.
    /// </summary>
    public Task<ReturnCode> EraseTelemetry()
    {
        var app = new EraseAllTelemetryData(Device, Sync, Timeout, Retries);
        return ExecuteUnwrappedAsync(app, ReturnCode.ExceptionRaised);
    }
}
