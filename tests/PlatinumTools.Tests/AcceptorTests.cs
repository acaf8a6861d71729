using System.Collections.Concurrent;
using System.Text;
using PlatinumTools.Core;
using PlatinumTools.Core.Events;
using PlatinumTools.Models;
using ZenvoVo.Core;
using ZenvoVo.Core.Flashing;
using ZenvoVo.Core.Utilities;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.ConnectionManager;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Protocol.CalibrationAnalyzer;
using ZenvoVo.Platinum.Pubsub;

namespace PlatinumTools.Tests;

/// <summary>
/// The device tests share the one simulated acceptor, so they run one at a time.
/// </summary>
[CollectionDefinition("Simulated acceptor", DisableParallelization = true)]
public class SimulatedAcceptorCollection;

/// <summary>
/// Each acceptor job, found through the connection manager and run by the library against the
/// simulated acceptor, whose own values are those of stubs/ZenvoVo.IO/SimulatedAcceptor.txt.
/// </summary>
[Collection("Simulated acceptor")]
public class AcceptorTests : IDisposable
{
    private readonly ConnectionManager _connectionManager;

    public AcceptorTests()
    {
        Library.Init();
        _connectionManager = new ConnectionManager();
    }

    public void Dispose() => _connectionManager.Dispose();

    private async Task<PlatinumAcceptor> AcceptorAsync()
    {
        // Ten seconds bounds only the wait for the device to show up. After a reboot or a flash
        // the acceptor returns as a new device object, so tests call this again rather than keep
        // the old one.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        return (PlatinumAcceptor)(await _connectionManager.WaitForDevice(DeviceType.Acceptor, timeout.Token)).Device;
    }

    private async Task<PlatinumBootloader> BootloaderAsync()
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        return (PlatinumBootloader)(await _connectionManager.WaitForDevice(DeviceType.Bootloader, timeout.Token)).Device;
    }

    /// <summary>A firmware image as the simulated bootloader takes it: revision, body, CRC-32.</summary>
    private static BinaryFile Image(Revlev revision, bool intact = true)
    {
        // Revision first, because the simulated bootloader takes the image's first 8 bytes as the
        // firmware info it reports. The image is 8 + 1500 body bytes + 4 CRC bytes = 1512, exactly
        // three 504-byte blocks.
        byte[] body = [.. revision.Serialize(), .. Enumerable.Range(0, 1500).Select(i => (byte)i)];
        // A spoiled image differs only in the lowest CRC bit, so its length and blocks stay the
        // same and only the check at apply fails.
        return BinaryFile.From([.. body, .. (Crc32.ComputeChecksum(body) ^ (intact ? 0u : 1u)).ToBytesLe()]);
    }

    private class ProgressMonitor : IProgressMonitor
    {
        public List<string> Messages { get; } = [];
        public List<string> Failures { get; } = [];
        public List<double> Progress { get; } = [];
        /// <summary>
        /// Only the format string is kept, so assertions match the unformatted text.
        /// </summary>
        public void ReportMessage(string format, params object[] args) => Messages.Add(format);
        public void ReportFailure(string format, params object[] args) => Failures.Add(format);
        public void ReportProgress(double progress) => Progress.Add(progress);
    }

    /// <summary>A single-threaded context, as a screen's UI thread is: what is posted to it runs in turn on its one thread.</summary>
    private class SingleThreadContext : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _work = new();
        /// <summary>
        /// The thread makes itself the current context, so continuations posted back run on this
        /// same thread. The collection is never completed, so IsBackground is what lets the test
        /// process end.
        /// </summary>
        public SingleThreadContext() => new Thread(() => { SetSynchronizationContext(this); foreach (var work in _work.GetConsumingEnumerable()) work(); }) { IsBackground = true }.Start();
        public override void Post(SendOrPostCallback d, object? state) => _work.Add(() => d(state));
    }

    /// <summary>
    /// Starts a job on a single-threaded context and tells whether that thread was free while the job waited
    /// for the event given, and the job's result.
    /// </summary>
    private static async Task<(bool, ReturnCode)> OnSingleThreadAsync(PlatinumAcceptor acceptor, CalEvents waitedFor, Func<Task<ReturnCode>> job)
    {
        var context = new SingleThreadContext();
        var running = new TaskCompletionSource<Task<ReturnCode>>();
        var free = new TaskCompletionSource<bool>();
        void OnEvent(object _, BaseEvent e)
        {
            // The check is posted to the job's own thread. If the job held that thread until it
            // finished, the check would run only afterwards and see IsCompleted true. So the
            // result is true only when the thread was free while the job still ran.
            if (e.EventId == (ushort)waitedFor) context.Post(_ => free.TrySetResult(!running.Task.Result.IsCompleted), null);
        }

        acceptor.OnPubsubEvent += OnEvent;
        // running is set inside this first posted action. A check posted during job() runs only
        // after it, so running.Task.Result never blocks.
        context.Post(_ => running.SetResult(job()), null);
        // The outer await yields the job's task and the inner one its result. The 10 s limit
        // applies only to the event.
        var result = (await free.Task.WaitAsync(TimeSpan.FromSeconds(10)), await await running.Task);
        // Unsubscribing keeps later events from posting to this context after the test is done
        // with it.
        acceptor.OnPubsubEvent -= OnEvent;
        return result;
    }

    [Fact]
    public async Task PingReportsTheFirmware()
    {
        var acceptor = await AcceptorAsync();

        Assert.Equal(ReturnCode.Success, await acceptor.PingAsync());
        var info = await acceptor.GetFirmwareInfoAsync();
        Assert.Equal((2, "USA", "RELEASE 2026-11-02"), (info.Model, info.Iso, info.StatString));
        Assert.Equal("0.122.20", (await acceptor.GetFirmwareRevisionAsync()).ToString());
        Assert.True(await acceptor.IsRevisionAtLeastAsync(Revlev.From("0.122.17")));
    }

    [Fact]
    public async Task SerialNumberReadsBackWhatWasWritten()
    {
        var acceptor = await AcceptorAsync();

        Assert.Equal("PT0001234", await acceptor.GetSerialNumberAsync());
        Assert.Equal(ReturnCode.Success, await acceptor.SetSerialNumberAsync("PT7654321"));
        Assert.Equal("PT7654321", await acceptor.GetSerialNumberAsync());
        // A serial number longer than the stored form is refused, and the refusal comes back as
        // TransientError, not Error.
        Assert.Equal(ReturnCode.TransientError, await acceptor.SetSerialNumberAsync("PT-TOO-LONG-1"));
    }

    [Fact]
    public async Task IdentityRecordsParse()
    {
        var acceptor = await AcceptorAsync();

        var hardware = await acceptor.ReadHardwareInfoAsync();
        Assert.Equal(('B', 'A', (ushort)500, (ushort)72), (hardware.UpperRevision, hardware.LowerRevision, hardware.CashboxCapacity, hardware.RailSizeMm));
        // The record also serializes a UUID in its standard hyphenated form.
        hardware.Uuid = "3f2a9c0e-71b8-4d55-a0c6-e1d2b3f40718";
        // Bytes 8 to 24 of the serialized record are the UUID as 16 raw bytes, the same slice the
        // simulated bootloader answers for command 102.
        Assert.Equal(Convert.FromHexString("3F2A9C0E71B84D55A0C6E1D2B3F40718"), hardware.Serialize()[8..24]);
        Assert.Equal("3F2A9C0E71B84D55A0C6E1D2B3F40718", await acceptor.ReadUniqueIdAsync());
        var table = await acceptor.ReadTableInfoAsync();
        Assert.Equal(("USD-2013-A", "1.4.0"), (table.Name, table.FileRevision.ToString()));
        Assert.Equal("0.4.2", (await acceptor.GetBootloaderRevisionAsync()).ToString());
    }

    [Fact]
    public async Task ConfigurationUploadIsReadBackAndABadSizeIsRefused()
    {
        var acceptor = await AcceptorAsync();

        var configuration = await acceptor.ReadConfigurationAsync();
        Assert.Equal((14, "PT0001234", (ushort)500, RailSizes.B72, 7), (configuration.Revision, configuration.SerialNumber,
            configuration.Stacking.CashboxCapacity, (RailSizes)configuration.Stacking.RailSizeMm, configuration.BillDisableList.Count(m => m.Denom != 0)));
        // The default configuration carries no serial number.
        Assert.Equal("", (await acceptor.ReadDefaultConfigurationAsync()).SerialNumber);

        configuration.Stacking.CashboxCapacity = 150;
        configuration.Security.LockoutSeconds = 30;
        Assert.Equal(ReturnCode.Success, await acceptor.WriteConfigurationAsync(configuration));
        var written = await acceptor.ReadConfigurationAsync();
        Assert.Equal(((ushort)150, (ushort)30), (written.Stacking.CashboxCapacity, written.Security.LockoutSeconds));

        // A 100-byte configuration is refused, and the next read shows the stored one is left as
        // it was.
        Assert.Equal(ReturnCode.Error, await acceptor.WriteConfigurationAsync(BinaryFile.From(new byte[100])));
        Assert.Equal((ushort)150, (await acceptor.ReadConfigurationAsync()).Stacking.CashboxCapacity);
        Assert.Equal(ReturnCode.Success, await acceptor.UploadFileAsync(BinaryFile.From(new byte[1300])));
    }

    [Fact]
    public async Task RebootLeavesTheBusAndTheAcceptorComesBack()
    {
        var acceptor = await AcceptorAsync();
        var removed = new TaskCompletionSource();
        acceptor.OnDeviceRemoved += (_, _) => removed.TrySetResult();

        // The flags are cleared again before the reboot, so the device awaited afterwards is the
        // acceptor.
        Assert.Equal(ReturnCode.Success, await acceptor.SetRamFlagsAsync(RamFlagTarget.Application, RamFlags.ApplicationCheckForUpdate));
        Assert.Equal(ReturnCode.Success, await acceptor.ClearRamFlagsAsync());
        Assert.Equal(ReturnCode.Success, await acceptor.Reboot());
        await removed.Task.WaitAsync(TimeSpan.FromSeconds(5));

        // Removal cancels the old acceptor's connection token.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => acceptor.SetSerialNumberAsync("PT0000001"));
        var again = await AcceptorAsync();
        // Each interface that arrives on the bus gets a new index, so a different index shows this
        // is a new arrival and not the old handle.
        Assert.NotEqual(acceptor.DataChannelIndex, again.DataChannelIndex);
        Assert.Equal(ReturnCode.Success, await again.PingAsync());
    }

    [Fact]
    public async Task RefusalsAndMissingRepliesAreFailures()
    {
        var acceptor = await AcceptorAsync();

        Assert.Equal(ReturnCode.Error, await acceptor.EnableCliAsync(Encoding.ASCII.GetBytes("0000")));
        // A closed acceptor reads no reply at all, so not even the session opens.
        acceptor.Dispose();
        // Both calls fail for the same reason, a reply that never comes, yet the two jobs report
        // different codes: Error and ERR.
        Assert.Equal(ReturnCode.Error, await acceptor.SetSerialNumberAsync("PT0000001"));
        Assert.Equal(ReturnCode.ERR, await acceptor.PingAsync());
    }

    [Fact]
    public async Task BillsSlotsAndTheDisableList()
    {
        var acceptor = await AcceptorAsync();

        Assert.Equal(["USD 1", "USD 2", "USD 5", "USD 10", "USD 20", "USD 50", "USD 100"], (await acceptor.ReadBillNamesAsync()).Names);
        Assert.Equal(7, await acceptor.GetSlotCount());
        Assert.Equal("USD-005-A", await acceptor.GetMriBySlot(2));
        var billId = await acceptor.GetBillIdBySlot(4);
        Assert.Equal((20, 1), (billId.Denom, billId.Version));
        Assert.Equal("USD-020-A", await acceptor.GetMriFromBillId(billId));
        // A slot past the seven bills gives an empty string, not an exception.
        Assert.Equal("", await acceptor.GetMriBySlot(9));

        var mask = Assert.Single((await acceptor.GetBillDisableList()).Masks);
        Assert.Equal((2, 1, false, true), (mask.Denom, mask.Version, mask.LuDisabled, mask.RuDisabled));
        Assert.Equal(ReturnCode.Success, await acceptor.SetBabAcceptanceMask(1, 0xFFFF));
        Assert.Equal(ReturnCode.Success, await acceptor.SetBillDisableList(
            [new BillIdEnableMask { Denom = 50, Version = 1, RdDisabled = true }, new BillIdEnableMask { Denom = 100, Version = 1, LdDisabled = true }]));
        var masks = (await acceptor.GetBillDisableList()).Masks;
        // Writing the list replaces it: the 2/1 mask read earlier is gone.
        Assert.Equal([(50, true, false), (100, false, true)], masks.Select(m => ((int)m.Denom, m.RdDisabled, m.LdDisabled)));
    }

    [Fact]
    public async Task EntitlementIsWrittenReadAndDeleted()
    {
        var acceptor = await AcceptorAsync();
        var entitlement = new Entitlement(EntitlementTypes.UNKNOWN, 0, 3, [1, 2, 3, 4]);
        entitlement.Validate(await acceptor.ReadUniqueIdAsync(), [9, 9, 9]);

        Assert.Equal(ReturnCode.Success, await acceptor.WriteEntitlementAsync(EntitlementTypes.UpdateAnyCountry, entitlement));
        var read = await acceptor.ReadEntitlementAsync(EntitlementTypes.UpdateAnyCountry);
        Assert.Equal(entitlement.Serialize(), read.Serialize());
        // These are the values read back from the device, not the ones given to the constructor.
        Assert.Equal((1, 1, 3), (read.EntitlementBaseStruct.Type, read.EntitlementBaseStruct.UniqueUsageCounter, read.EntitlementBaseStruct.UsagesLeft));

        Assert.Equal(ReturnCode.Success, await acceptor.DeleteEntitlementAsync(EntitlementTypes.UpdateAnyCountry));
        // After deletion the read still succeeds but carries no data.
        Assert.Empty((await acceptor.ReadEntitlementAsync(EntitlementTypes.UpdateAnyCountry)).EntitlementData);
        // Deleting an entitlement that is not there gives TransientError.
        Assert.Equal(ReturnCode.TransientError, await acceptor.DeleteEntitlementAsync(EntitlementTypes.UpdateAnyCountry));
    }

    [Fact]
    public async Task StoredCalibrationProfileAndReportParse()
    {
        var acceptor = await AcceptorAsync();

        var profile = await acceptor.ReadCalProfileAsync();
        Assert.Equal((CalProfileType.Paper, 3u, true), (profile.ProfileType, profile.Revision, profile.IsChecksumValid()));
        Assert.Equal(((ushort)512, (ushort)1024, (ushort)2048), (profile.UvData[4][255], profile.RedData[0][0], profile.IrData[2][100]));

        var report = await acceptor.ReadCalibrationResultAsync();
        Assert.Equal((4, "0.122.20", 40), (report.Global.CalibrationCount, report.Global.FirmwareRevision, report.Punch.Threshold));
        Assert.False(report.PassFail.Punch);
        Assert.Contains("\r\n", report.RawIni);
        Assert.NotEmpty(report.RunAnalysis()!);
        Assert.Equal(["Punch Threshold"], report.FailedTests);
        // The program's embedded diagnostics list, keyed by the first word of each failed check.
        var diagnostics = BaseStep.BaseStepLoader.LoadFromJson(Path.Combine(AppContext.BaseDirectory, "Diagnostics.json"));
        Assert.StartsWith("[Punch] \n The punch sensor readings", report.AnalyzeDiagnostics([.. diagnostics]));

        // Limits hold in the report's own units and percentages: a rail 200 mV, a current 1.9 mA (19 %)
        // and a motor time 200 us past their limits fail; a gain 5 % off its expected value passes.
        (report.CCS.Rail5V, report.CCS.CcsZero0Ua, report.MotorForward.AccTimeUs, report.AFE.Gain0) =
            (report.CCS.Max5VRailMv + 200, 11900, report.MotorForward.MaxAccTimeUs + 200, 1050);
        report.RunAnalysis();
        // Only the three values past their limits join the punch failure; the 5 % gain stays off
        // the list.
        Assert.Equal(["Punch Threshold", "Ccs Upper 5v Rail", "Ccs 0 0", "Motor Forward Cashbox Acceleration Time"], report.FailedTests);
    }

    [Fact]
    public async Task SensorProfilesAndCalibrationState()
    {
        var acceptor = await AcceptorAsync();

        Assert.All((await acceptor.ReadOasProfileAsync(4)).Data, v => Assert.Equal(1000, v));
        Assert.All((await acceptor.ReadCcsProfileAsync(ConstantCurrentSources.CCS1)).Data, v => Assert.Equal(20000u, v));
        Assert.Equal(8, (await acceptor.ReadValProfileAsync()).GetGain(SensorName.Sensor4, Wavelength.Ir));
        var profile = new SensorProfile(Enumerable.Range(1, 15).Select(i => (byte)i), new byte[15]);
        // Both arrays must have the same length; 15 against 14 throws.
        Assert.Throws<ArgumentException>(() => new SensorProfile(new byte[15], new byte[14]));
        Assert.Equal(ReturnCode.Success, await acceptor.WriteValProfileAsync(profile));
        Assert.Equal(profile.GainString, (await acceptor.ReadValProfileAsync()).GainString);

        Assert.True(await acceptor.IsCalibratedAsync());
        Assert.Equal(ReturnCode.Success, await acceptor.SetCalibrationEnableAsync(false));
        Assert.False(await acceptor.IsCalibratedAsync());
        Assert.Equal(ReturnCode.Success, await acceptor.SetCalibrationEnableAsync(true));
    }

    [Fact]
    public async Task DataCollectionWaitsForTheScanRetriesAndReadsValidationData()
    {
        var acceptor = await AcceptorAsync();
        // No sample is there before data collection is enabled.
        Assert.Null(await acceptor.ReadSampleAsync());

        Assert.Equal(ReturnCode.Success, await acceptor.EnableDataCollectionAsync(new DataCollectionConfig { Enabled = true }));
        Assert.Equal(ReturnCode.Success, await acceptor.ForceDcBillInsertAsync());
        // The device answers Timeout while the bill is still being scanned; one retry is enough.
        Assert.Null(await acceptor.ReadSampleAsync());
        Assert.Equal(ReturnCode.Success, await acceptor.ForceDcBillInsertAsync());
        var sample = await acceptor.ReadSampleAsync(retries: 1);
        Assert.Equal((0x100, 0x180, 0x540), (sample[SensorName.Sensor0, Wavelength.Uv, 0], sample[SensorName.Sensor0, Wavelength.Ir, 95], sample[SensorName.Sensor4, Wavelength.Red, 7]));

        var validation = Enumerable.Range(0, 96).Select(i => (ushort)(i * 40)).ToArray();
        Assert.Equal(ReturnCode.Success, await acceptor.SetValidationData(SensorName.Sensor2, Wavelength.Red, validation));
        // The validation data set here comes back as that channel of the next sample.
        Assert.Equal(validation, (await acceptor.ReadSampleAsync())[SensorName.Sensor2, Wavelength.Red]);

        Assert.Equal(ReturnCode.Success, await acceptor.DisableDataCollectionAsync());
        // Once collection is disabled, a forced insert is refused.
        Assert.Equal(ReturnCode.Error, await acceptor.ForceDcBillInsertAsync());
    }

    [Fact]
    public async Task TransportAndTachLog()
    {
        var acceptor = await AcceptorAsync();

        Assert.Equal(25u, await acceptor.MoveTachsAsync(25));
        Assert.Equal(3u, await acceptor.GetTachLogCountAsync());
        var entries = (await acceptor.ReadTachLogEntriesAsync(2)).ToList();
        Assert.Equal(2, entries.Count);
        // Both times are in milliseconds with sub-millisecond parts, so the parser keeps
        // fractions.
        Assert.Equal((2.05, 0.81, MotorState.Forward, BillState.Scanning),
            (entries[1].TimeStamp.TotalMilliseconds, entries[1].TachTime.TotalMilliseconds, entries[1].MotorState, entries[1].BillState));
        Assert.Equal(TimeSpan.FromMilliseconds(2500), await acceptor.ReadTachLogEpochAsync());
    }

    [Fact]
    public async Task ScanRecordsParse()
    {
        var acceptor = await AcceptorAsync();

        var barcode = await acceptor.ReadBarcodeValAsync();
        Assert.Equal((600, 900, 96), (barcode.Lower.Samples[0], barcode.Upper.Samples[95], barcode.Upper.Samples.Length));
        Assert.Equal([300, 306, 312, 318, 324, 330], (await acceptor.ReadBarcodeTimeAsync()).Samples.Select(s => (int)s));
        var metrics = await acceptor.ReadScanMetricsAsync();
        Assert.Equal((612u, 805u, 5000, 120), (metrics.BillLengthTachs, metrics.TachTimeAvgUs, (int)metrics.MonitorVoltages[0], metrics.BarcodeCal.UpperPulseWidth));
        var detail = Assert.Single((await acceptor.GetErrorDetail()).Details);
        Assert.Equal((7, 5, 4), (detail.ErrorTotal, detail.Label, detail.SensorErrors[3]));
        Assert.Equal(12, await acceptor.GetTpackClassCount());
        Assert.Equal(1, await acceptor.GetResultHistoryCount());
        var result = await acceptor.GetResultHistory(0);
        Assert.Equal((true, 5, 9120, 100), (result.IsValid, (int)result.Label, result.Value, result.Limit));
        Assert.Null(await acceptor.GetResultHistory(1));
    }

    [Fact]
    public async Task ScannerSettingsAndActuators()
    {
        var acceptor = await AcceptorAsync();

        Assert.Equal(ReturnCode.Success, await acceptor.SetScannerModeAsync(ScannerMode.Manual));
        Assert.Equal(ReturnCode.Success, await acceptor.SetGhostModeConfigurationAsync(new GhostModeConfiguration { Enabled = true, BillTachLength = 60 }));
        Assert.Equal(ReturnCode.Success, await acceptor.SetBarcodeValidationData(BarcodeValObservation.Which.Upper, new ushort[96]));
        Assert.Equal(ReturnCode.Success, await acceptor.PerformMockValidation(60));
        Assert.Equal(850u, await acceptor.CycleStackerMotorAsync());
        Assert.Equal(ReturnCode.Success, await acceptor.ToggleValLedsAsync(500, [true, false, true]));
    }

    [Fact]
    public async Task TelemetryIsReadClearedAndErased()
    {
        var acceptor = await AcceptorAsync();

        var telemetry = await acceptor.ReadTelemetryAsync();
        Assert.Empty(telemetry.UnparsedData);
        Assert.Equal((4210u, "PT0001234", 1500u), (telemetry.GetField<uint>("TotalBillsStacked").Value, telemetry.GetField<string>("UnitSN").Value,
            telemetry.GetField<IList<TelemetryAcceptanceData>>("AcceptanceData").Value[0].TotalValid));
        Assert.Contains("0.122.20", telemetry.TelemetryMetaJson);

        Assert.Equal(ReturnCode.Success, await acceptor.ClearAcceptanceDataTelemetryAsync());
        telemetry = await acceptor.ReadTelemetryAsync();
        Assert.Equal((4210u, 0u), (telemetry.GetField<uint>("TotalBillsStacked").Value,
            telemetry.GetField<IList<TelemetryAcceptanceData>>("AcceptanceData").Value[0].TotalValid));

        Assert.Equal(ReturnCode.Success, await acceptor.EraseTelemetryAsync());
        Assert.Equal(0u, (await acceptor.ReadTelemetryAsync()).GetField<uint>("TotalBillsStacked").Value);
    }

    [Fact]
    public async Task ErrorAndSystemLogs()
    {
        var acceptor = await AcceptorAsync();

        var errors = (await acceptor.GetErrorsAsync()).ToList();
        Assert.Equal(["Bill jammed in transport", "Cashbox removed while busy", "Lock changed state"], errors.Select(e => e.Message));
        Assert.Equal((ErrorReport.ErrorPriority.Major, ZenvoVo.Platinum.Pubsub.Publishers.Scan), (errors[0].Priority, errors[0].Reporter));

        var entry = await acceptor.ReadLogEntryAsync();
        var message = (await acceptor.ReadLogMessageAsync(entry)).Message;
        Assert.Equal((int)entry.EntrySize, message.Length);
        Assert.StartsWith("0000012.041 SYS power up", message);
        Assert.EndsWith("stacked in 812 ms\r", message);
    }

    [Fact]
    public async Task AutoCalibrationFollowsTheEvents()
    {
        var acceptor = await AcceptorAsync();
        var seen = new List<ushort>();

        Assert.Equal(ReturnCode.SUCCESS, await acceptor.AutoCalibrateAsync(new CalibrationConfig { DoSave = true }, TimeSpan.FromSeconds(5),
            (_, e) => seen.Add(e!.EventId)));
        Assert.Equal([(ushort)CalEvents.CALIBRATION_START, (ushort)CalEvents.INSERT_PAPER, (ushort)CalEvents.INSERTED_PAPER,
            (ushort)CalEvents.CALIBRATION_COMPLETED, (ushort)CalEvents.CALIBRATION_WRITE_COMPLETED], seen);
        // Awaited on a single-threaded context, as a screen's, the waits for the events leave its thread free.
        Assert.Equal((true, ReturnCode.SUCCESS), await OnSingleThreadAsync(acceptor, CalEvents.INSERTED_PAPER,
            () => acceptor.AutoCalibrateAsync(new CalibrationConfig { DoSave = true }, TimeSpan.FromSeconds(5))));
    }

    [Fact]
    public async Task AutoCalibrationTimesOutWithoutTheSaveEvent()
    {
        var acceptor = await AcceptorAsync();

        // Without DoSave the write-completed event never arrives, so the call ends at its 2 s
        // limit with ERR.
        Assert.Equal(ReturnCode.ERR, await acceptor.AutoCalibrateAsync(new CalibrationConfig { DoSave = false }, TimeSpan.FromSeconds(2)));
    }

    [Fact]
    public async Task CollectedProfileIsReadInChunksAndPassesItsChecks()
    {
        var acceptor = await AcceptorAsync();
        // No profile is there before one has been collected.
        Assert.Null(await acceptor.ReadLastCalProfileAsync());

        Assert.Equal(ReturnCode.SUCCESS, await acceptor.CollectCalibrationProfileAsync(CalProfileType.Golden, TimeSpan.FromSeconds(5)));
        var profile = await acceptor.ReadLastCalProfileAsync();
        Assert.Equal((CalProfileType.Golden, true), (profile.ProfileType, profile.IsChecksumValid()));
        var check = new CalProfileCheck(profile);
        Assert.True(check.Evaluate().IsPassing);
        Assert.True(check.IsPassingMonotonicCheck);
        // A curve that drops within a section fails the profile and its monotonic check.
        profile.IrData[0][100] = 0;
        Assert.False(check.Evaluate().IsPassing);
        Assert.False(check.IsPassingMonotonicCheck);
        Assert.Equal(ReturnCode.SUCCESS, await acceptor.CalibrateValArrayAsync(true));
        Assert.Equal((true, ReturnCode.SUCCESS), await OnSingleThreadAsync(acceptor, CalEvents.WRITE_READY,
            () => acceptor.CollectCalibrationProfileAsync(CalProfileType.Golden, TimeSpan.FromSeconds(5))));
    }

    [Fact]
    public async Task SensorMonitorPublishesSamplesWhileEnabled()
    {
        var acceptor = await AcceptorAsync();
        var sample = new TaskCompletionSource<ushort[]>();
        void OnEvent(object _, BaseEvent e)
        {
            if (e is SensorMon monitor) sample.TrySetResult(monitor.GetData().DeserializeShort());
        }

        acceptor.OnPubsubEvent += OnEvent;
        // Another subscriber leaving does not stop the events for this one.
        void Other(object _, BaseEvent e) { }
        acceptor.OnPubsubEvent += Other;
        acceptor.OnPubsubEvent -= Other;
        Assert.Equal(ReturnCode.Success, await acceptor.SetSensorMonitorAsync(
            new SensorMonitor { Enabled = true, TargetSensor = SensorMonitor.Target.Lever, SamplesInAverage = 8, SampleRateMs = 100 }));
        Assert.Equal([300, 304, 302, 300, 298, 300, 302, 304], await sample.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.Equal(ReturnCode.Success, await acceptor.SetSensorMonitorAsync(new SensorMonitor()));
        acceptor.OnPubsubEvent -= OnEvent;
    }

    [Fact]
    public async Task FlashedFirmwareComesBackWithItsRevision()
    {
        // The second pass flashes the factory revision back, so later tests find 0.122.20 again.
        foreach (var revision in new[] { new Revlev(0, 123, 1), new Revlev(0, 122, 20) })
        {
            var monitor = new ProgressMonitor();
            Assert.Equal(ReturnCode.Success, await (await AcceptorAsync()).FlashUpdateTargetAsync(Image(revision), _connectionManager, monitor, TimeSpan.FromSeconds(30)));
            // The three progress steps follow the image's three 504-byte blocks.
            Assert.Equal([0.34, 0.67, 1, 1], monitor.Progress);
            Assert.Equal("Update Complete", monitor.Messages.Last());

            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            // The equality check below confirms that the device found reports the revision just
            // flashed.
            var back = await _connectionManager.WaitForDevice(DeviceType.Acceptor, timeout.Token, minFirmware: revision);
            Assert.Equal(revision.ToString(), (await back.Device.GetFirmwareRevisionAsync()).ToString());
        }
    }

    [Fact]
    public async Task FlashHoldsTheLockAndDropsDeviceNotificationsUntilItSucceeds()
    {
        var recorder = new CoreTests.Recorder<DeviceNotificationEvent>();
        PubSubManager.Instance.Subscribe(recorder);

        var acceptor = await AcceptorAsync();
        // Not awaited yet: the first flash must hold the lock while the second call is made.
        var flash = Flash();
        Assert.True(ExclusiveFlashUpdate.Instance.IsLocked);
        // A flash started while one runs is refused with Busy and waits for nothing.
        Assert.Equal(ReturnCode.Busy, await Flash());
        // These two notifications arrive while the flash holds the lock. The recorder below shows
        // they are dropped, so only Detached, sent after release, reaches it.
        PubSubManager.Instance.Notify(new DeviceNotificationEvent(DeviceEventType.Attached, "PT1", "usb1"));
        await PubSubManager.Instance.DebouncedNotify(new DeviceNotificationEvent(DeviceEventType.Updated, "PT1", "usb1"),
            TimeSpan.FromMilliseconds(1), BufferedRuleType.KeepFirst);
        Assert.Equal(ReturnCode.Success, await flash);
        Assert.False(ExclusiveFlashUpdate.Instance.IsLocked);
        PubSubManager.Instance.Notify(new DeviceNotificationEvent(DeviceEventType.Detached, "PT1", "usb1"));

        Assert.Equal(DeviceEventType.Detached, recorder.Take(1).Single().EventType);
        PubSubManager.Instance.Unsubscribe(recorder);

        Task<ReturnCode> Flash() => ExclusiveFlashUpdate.Instance.FlashUpdateAsync(acceptor, Image(new Revlev(0, 122, 20)),
            _connectionManager, new DevNullMonitor(), TimeSpan.FromSeconds(30));
    }

    [Fact]
    public async Task FlashWithoutABootloaderInTimeIsCancelled()
    {
        var acceptor = await AcceptorAsync();

        // 100 ms is too short for the bootloader to appear, but the acceptor has already restarted
        // into it. So the test reboots the bootloader to give later tests the acceptor back.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            acceptor.FlashUpdateTargetAsync(Image(new Revlev(0, 123, 1)), _connectionManager, new ProgressMonitor(), TimeSpan.FromMilliseconds(100)));
        // The bootloader turns up later; its reboot brings the unchanged acceptor back.
        Assert.Equal(ReturnCode.Success, await (await BootloaderAsync()).Reboot());
        Assert.Equal("0.122.20", (await (await AcceptorAsync()).GetFirmwareRevisionAsync()).ToString());
    }

    [Fact]
    public async Task RefusedImageReleasesTheFlashLockAndLeavesTheBootloaderWhichAnswersAndBootsTheApplication()
    {
        var monitor = new ProgressMonitor();
        // The spoiled CRC is found only at apply, so the blocks upload and the one failure comes
        // from the apply step.
        Assert.Equal(ReturnCode.Error, await ExclusiveFlashUpdate.Instance.FlashUpdateAsync(await AcceptorAsync(),
            Image(new Revlev(0, 123, 1), intact: false), _connectionManager, monitor, TimeSpan.FromSeconds(30)));
        Assert.StartsWith("Apply upload failed", Assert.Single(monitor.Failures));
        Assert.False(ExclusiveFlashUpdate.Instance.IsLocked);

        // The flash job has disposed the bootloader it used; a new manager finds it again.
        using var manager = new ConnectionManager();
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var bootloader = (PlatinumBootloader)(await manager.WaitForDevice(DeviceType.Bootloader, timeout.Token)).Device;
        Assert.Equal("0.4.2", (await bootloader.GetBootloaderRevisionAsync()).ToString());
        Assert.Equal("3F2A9C0E71B84D55A0C6E1D2B3F40718", await bootloader.GetSerialNumberAsync());
        Assert.Equal([ReturnCode.Success, ReturnCode.Success, ReturnCode.Success, ReturnCode.Success],
            [await bootloader.PingAsync(), bootloader.TransmitAesIv(new byte[16]), bootloader.RequestFlashUpdatePermission(0xA000_0000, 0, 504), bootloader.SendFlashBlock(0, new byte[504])]);
        var range = Assert.Single(bootloader.GetCrcRanges(BootTarget.App).Ranges);
        // The refused image left the application's CRC range unchanged, so the expected and actual
        // checksums both equal the factory range's CRC.
        Assert.Equal([0xA000_0000, range.Crc, range.Crc, 8, 0x80000, 504, 3000],
            new[] { range.Start, bootloader.GetExpectedChecksum(BootTarget.App), bootloader.GetActualChecksum(BootTarget.App), bootloader.GetFlashAlignment(),
                bootloader.GetFlashSize(), bootloader.GetDynamicBlockSize(), bootloader.GetCommTimeout(BootTarget.App) }.Select(v => v!.Value));
        // The bootloader reports itself as the running target.
        Assert.Equal(BootTarget.Self, bootloader.GetBootId());

        // Booting the application leaves the shared device as an acceptor with the factory
        // revision, as later tests expect.
        Assert.Equal(ReturnCode.Success, bootloader.BootToTarget(BootTarget.App));
        Assert.Equal("0.122.20", (await (await AcceptorAsync()).GetFirmwareRevisionAsync()).ToString());
    }
}
