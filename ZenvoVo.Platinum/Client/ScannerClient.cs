/*
 * Exposes the scanner operations of a bulk USB device as async methods. Each call builds one new
 * app object from the base client's Device, Sync lock, Timeout and Retries and hands it to
 * ExecuteAsync or ExecuteUnwrappedAsync. Every method returning a ReturnCode, uint or ulong goes
 * through ExecuteUnwrappedAsync, and the rest go through ExecuteAsync. A few methods reshape the
 * result: tach log entries are copied into a list, the tach log epoch is scaled into a TimeSpan,
 * and the two count queries unwrap a nullable byte. The class itself holds only a static logger,
 * so calls share no state here beyond what the base class holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum.Client.UsbApp;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client;

internal class ScannerClient : BaseBulkClient
{
    /// <summary>
    /// One logger is shared by all instances, and in this class it is used only by the constructor.
    /// </summary>
    private static readonly ILog Logger = LogProvider.For<ScannerClient>();

    public ScannerClient(IPlatinumBulkDevice device, AsyncLock asyncLock)
        : base(device, asyncLock)
    {
        Logger.Debug("Created new {Name} client: {Id}", "ScannerClient", device.DeviceId);
    }

    /// <summary>
    /// Unlike most methods here, the retry count comes from the caller rather than the client's
    /// Retries, and it defaults to 0.
    /// </summary>
    public Task<ScanData> ReadNextSampleAsync(int retries = 0)
    {
        var app = new DataCollectionApp(Device, Sync, Timeout, retries);
        return ExecuteAsync(app);
    }

    public Task<ReturnCode> EnableDataCollectionAsync(DataCollectionConfig config)
    {
        // Data-collection setup and ForceDcBillInsert pass a fixed retry count of 0 and ignore the
        // client's Retries setting.
        var app = new DcConfigApp(Device, Sync, config, Timeout, 0);
        // ReturnCode.ExceptionRaised is the second argument to ExecuteUnwrappedAsync in every
        // ReturnCode-returning method of this class.
        return ExecuteUnwrappedAsync(app, ReturnCode.ExceptionRaised);
    }

    public Task<ReturnCode> ForceDcBillInsert()
    {
        var app = new ForceDcBillInsertApp(Device, Sync, Timeout, 0);
        return ExecuteUnwrappedAsync(app, ReturnCode.ExceptionRaised);
    }

    public Task<SensorProfile> ReadValProfileAsync()
    {
        var app = new CalGetValProfileApp(Device, Sync, Timeout, Retries);
        return ExecuteAsync(app);
    }

    public Task<ReturnCode> WriteValProfileAsync(SensorProfile profile)
    {
        var app = new CalSetValProfileApp(Device, Sync, profile, Timeout, Retries);
        return ExecuteUnwrappedAsync(app, ReturnCode.ExceptionRaised);
    }

    /// <summary>
    ///     Enables or disables the live sensor monitoring. The device will send notifications with
    ///     the most recent sensor readings from the device which may be used during active data
    ///     collection transactions.
    /// </summary>
    /// <param name="monitor">Sensor monitor configuration object</param>
    /// <returns>The response from the device</returns>
    public Task<ReturnCode> SetSensorMonitorAsync(SensorMonitor monitor)
    {
        // SensorMonitorApp and SetScannerModeApp take their argument before Sync, while most other
        // app constructors here take Sync second, so keep each constructor's own order when
        // editing.
        var app = new SensorMonitorApp(Device, monitor, Sync, Timeout, Retries);
        return ExecuteUnwrappedAsync(app, ReturnCode.ExceptionRaised);
    }

    /// <summary>
    ///     Sets the current overall device state.
    /// </summary>
    /// <param name="mode">Device state mode</param>
    /// <returns>The response from the device</returns>
    public Task<ReturnCode> SetScannerModeAsync(ScannerMode mode)
    {
        var app = new SetScannerModeApp(Device, mode, Sync, Timeout, Retries);
        return ExecuteUnwrappedAsync(app, ReturnCode.ExceptionRaised);
    }

    public Task<uint> MoveTachsAsync(int tachs)
    {
        var app = new MoveTachsApp(Device, tachs, Sync, Timeout, Retries);
        // Numeric results pass 0U as the second argument instead, as do GetTachLogCount and
        // CycleStackerMotorAsync.
        return ExecuteUnwrappedAsync(app, 0U);
    }

    public Task<uint> GetTachLogCount()
    {
        var app = new GetTachLogCountApp(Device, Sync, Timeout, Retries);
        return ExecuteUnwrappedAsync(app, 0U);
    }

    public async Task<IEnumerable<ScanTachLogEntry>> ReadTachLogEntries(uint count)
    {
        var app = new ReadTachLogApp(Device, Sync, Timeout, Retries, count);
        var response = await ExecuteAsync(app);

        // A null response becomes an empty sequence, and otherwise the entries are copied into a
        // new List, so the caller gets a materialised collection rather than the response object.
        return response != null ? new List<ScanTachLogEntry>(response) : Enumerable.Empty<ScanTachLogEntry>();
    }

    public async Task<BarcodeValObservation> ReadBarcodeValData(BarcodeValObservation.Which which)
    {
        var app = new ReadBarcodeValData(Device, Sync, Timeout, Retries, which);
        return await ExecuteAsync(app);
    }

    public async Task<BarcodeTimeObservation> ReadBarcodeTimeData()
    {
        var app = new ReadBarcodeTimeData(Device, Sync, Timeout, Retries);
        return await ExecuteAsync(app);
    }

    public async Task<TimeSpan> ReadTachLogEpoch()
    {
        // The raw ulong is treated as microseconds, so dividing by 1000.0 gives milliseconds:
        // 2,500,000 becomes 2500 ms, a TimeSpan of 2.5 seconds, and 0 gives TimeSpan.Zero.
        var app = new ReadTachLogEpoch(Device, Sync, Timeout, Retries);
        // Data was returned as milliseconds, but the resolution is in microseconds...
        return TimeSpan.FromMilliseconds(await ExecuteUnwrappedAsync(app, 0UL) / 1000.0);
    }

    public async Task<ScanMetrics> ReadScanMetrics()
    {
        var app = new ReadScanMetrics(Device, Sync, Timeout, Retries);
        return await ExecuteAsync(app);
    }

    public async Task<ReturnCode> SetValidationData(SensorName sensorName, Wavelength wavelength, ushort[] data)
    {
        var app = new SetValidationData(Device, Sync, Timeout, Retries, sensorName, wavelength, data);
        return await ExecuteUnwrappedAsync(app, ReturnCode.ExceptionRaised);
    }

    public async Task<ReturnCode> SetBarcodeValidationData(BarcodeValObservation.Which which, ushort[] data)
    {
        var app = new SetBarcodeValidationData(Device, Sync, Timeout, Retries, which, data);

        return await ExecuteUnwrappedAsync(app, ReturnCode.ExceptionRaised);
    }

    public async Task<ReturnCode> PerformMockValidation(int tachLength)
    {
        var app = new MockScan(Device, Sync, Timeout, Retries, tachLength);

        return await ExecuteUnwrappedAsync(app, ReturnCode.ExceptionRaised);
    }

    public async Task<ErrorDetail> GetValidationDebugErrorLog()
    {
        var app = new GetValidationDebugErrorLog(Device, Sync, Timeout, Retries);

        return await ExecuteAsync(app);
    }

    public async Task<byte> GetTpackClassCount()
    {
        var app = new GetTpackClassCount(Device, Sync, Timeout, Retries);

        // Value is a nullable byte, and GetValueOrDefault turns a missing value into 0, so a
        // caller cannot tell an absent count from a count of zero.
        return (await ExecuteAsync(app)).Value.GetValueOrDefault();
    }

    public async Task<byte> GetResultHistoryCount()
    {
        var app = new GetResultHistoryCount(Device, Sync, Timeout, Retries);

        // This uses the same unwrapping as GetTpackClassCount, so a missing count is reported as
        // 0.
        return (await ExecuteAsync(app)).Value.GetValueOrDefault();
    }

    public async Task<ClfResult> GetResultHistory(byte index)
    {
        // The index is passed through as given, and this method does not compare it with
        // GetResultHistoryCount.
        var app = new GetResultHistory(Device, Sync, Timeout, Retries, index);

        return await ExecuteAsync(app);
    }

    public async Task<ReturnCode> SetGhostModeAsync(GhostModeConfiguration configuration)
    {
        var app = new SetGhostMode(Device, Sync, Timeout, Retries, configuration);

        return await ExecuteUnwrappedAsync(app, ReturnCode.ExceptionRaised);
    }

    public async Task<uint> CycleStackerMotorAsync()
    {
        var app = new CycleStackerMotor(Device, Sync, Timeout, Retries);

        return await ExecuteUnwrappedAsync(app, 0U);
    }

    public async Task<ReturnCode> ToggleValLed(short time, byte[] leds)
    {
        var app = new ToggleValLed(Device, Sync, Timeout, Retries, time, leds);

        return await ExecuteUnwrappedAsync(app, ReturnCode.ExceptionRaised);
    }
}
