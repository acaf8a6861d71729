/*
 * Performs one-time, process-wide setup by registering a parser type with the shared ParserFactory
 * for each packet and value type, and holds global HID timing options. Init is guarded by a lock
 * and a flag, so concurrent or repeated calls register the set only once. LibraryOptions supplies
 * two presets that differ only in cleanup delay and in whether structures are flushed on
 * enumeration errors.
 */
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum.Protocol;
using System;
using System.Reflection;
using ZenvoVo.Core;
using ZenvoVo.Platinum.ConnectionManager;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.Pubsub;
using ZenvoVo.Platinum.Configuration;
using ZenvoVo.Platinum.Serializers;

namespace ZenvoVo.Platinum;

/// <summary>
/// Static class that will initialize the library as a whole.
/// Library must be initialized before attempting to use any
/// of the library features.
/// </summary>
public static class Library
{
    /// <summary>
    /// Indicates whether the library has been intiialized. To intialize the
    /// library simply call <see cref="Init"/>.
    /// </summary>
    private static bool _isInitialized = false;
    private static readonly ILog Logger = LogProvider.For<PlatinumAcceptor>();
    /// <summary>
    /// Serializes Init, so two threads cannot both see the flag as false and both run the
    /// registrations.
    /// </summary>
    private static readonly object _sync = new object();


    /// <summary>
    /// Gets the current version of the library.
    /// </summary>
    public static string Version => typeof(Library).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;

    /// <summary>
    /// Initialize the entire Library. Repeated calls have no further effect.
    /// </summary>
    public static void Init()
    {
        lock (_sync)
        {
            // Checked inside the lock, so a second caller that was blocked behind the first sees
            // true once the first has finished registering.
            if (_isInitialized)
                return;

            // The flag is set before any registration runs. If a Register call throws, later calls
            // to Init return immediately and do not retry the remaining registrations.
            _isInitialized = true;

            // register Revlev parser
            ParserFactory.Instance.Register<Revlev, RevlevParser>();

            // pubsub
            ParserFactory.Instance.Register<BaseEvent, BaseEventParser>();

            // all messages
            ParserFactory.Instance.Register<ServerResponse, ServerResponseParser>();

            // register values that will be parsable
            ParserFactory.Instance.Register<PacketedString, PacketedStringParser>();
            ParserFactory.Instance.Register<PacketedByte, PacketedByteParser>();
            ParserFactory.Instance.Register<PacketedShort, PacketedShortParser>();
            ParserFactory.Instance.Register<PacketedIntegerLe, PacketedIntegerLeParser>();
            ParserFactory.Instance.Register<DataCollectionConfig, DataCollectionConfigParser>();
            ParserFactory.Instance.Register<CalProfile, CalProfileParser>();
            ParserFactory.Instance.Register<SensorProfile, SensorProfileParser>();
            ParserFactory.Instance.Register<FirmwareInfo, FirmwareInfoParser>();
            ParserFactory.Instance.Register<CalOasProfile, CalOasProfileParser>();
            ParserFactory.Instance.Register<CcsProfile, CcsProfileParser>();

            // bootloader
            ParserFactory.Instance.Register<BootloaderPacket, BootloaderPacketParser>();
            ParserFactory.Instance.Register<BootloaderResponse, BootloaderResponseParser>();
            ParserFactory.Instance.Register<BootloaderCrcRanges, BootloaderCrcRangesParser>();
            ParserFactory.Instance.Register<PacketedHexString, PacketedHexStringParser>();
            ParserFactory.Instance.Register<ParseableReturnCode, ParseableReturnCodeParser>();

            // at speed
            ParserFactory.Instance.Register<SensorMonitor, SensorMonitorParser>();

            // configuration blob parser
            ParserFactory.Instance.Register<ConfigurationBlob, ConfigurationBlobParser>();

            // calibration
            ParserFactory.Instance.Register<CalibrationResult, CalibrationResultParser>();

            // feeder
            ParserFactory.Instance.Register<ScanData, ScanDataParser>();
            ParserFactory.Instance.Register<TableInformation, TableInformationParser>();
            ParserFactory.Instance.Register<HardwareInformation, HardwareInformationParser>();

            // Parsable logs
            ParserFactory.Instance.Register<LogEntry, LogEntryParser>();
            ParserFactory.Instance.Register<LogEntryMessage, LogEntryMessageParser>();
            ParserFactory.Instance.Register<ScanTachLogEntry, ScanTachLogEntryParser>();
            // The array form gets its own parser, registered against the closed generic type
            // PacketedArray<ScanTachLogEntry>, separate from the single-entry parser on the
            // previous line.
            ParserFactory.Instance.Register<PacketedArray<ScanTachLogEntry>, ScanTachLogEntryArrayParser>();
            ParserFactory.Instance.Register<NullPacketedBool, NullPacketedBoolParser>();

            // fleet messages
            ParserFactory.Instance.Register<ErrorReport, ErrorReportParser>();
            ParserFactory.Instance.Register<TelemetryReport, TelemetryReportParser>();

            // barcodeValidation
            ParserFactory.Instance.Register<BarcodeValObservation, BarcodeValDataParser>();
            ParserFactory.Instance.Register<PacketedU64Le, PacketedU64LeParser>();
            ParserFactory.Instance.Register<BarcodeTimeObservation, BarcodeTimeObservationParser>();
            ParserFactory.Instance.Register<ScanMetrics, ScanMetricsParser>();

            // Calibration results
            ParserFactory.Instance.Register<CalibrationResult.CalBarcode, CalBarcodeParser>();

            // Bill names
            ParserFactory.Instance.Register<BillNames, BillNamesParser>();

            // error detail with extra details
            ParserFactory.Instance.Register<ErrorDetail, ErrorDetailParser>();

            // CLF Result
            ParserFactory.Instance.Register<ClfResult, ClfResultParser>();

            // BillId ID values
            ParserFactory.Instance.Register<BillId, BillIdParser>();

            // BillId System config
            ParserFactory.Instance.Register<BillIdEnableMasks, BillIdEnableMasksParser>();

            // Entitlement
            ParserFactory.Instance.Register<Entitlement, EntitlementParser>();
        }
    }

    /// <summary>
    /// Mutable global options, initialized from a fresh Default instance. Because Default builds a
    /// new object on each access, changing properties here never alters what Default returns later.
    /// Assigning DockerLinuxStretch replaces the whole set at once.
    /// </summary>
    public static LibraryOptions Options = LibraryOptions.Default;
}

/// <summary>
/// Properties are plain get/set values with no validation, so zero or negative TimeSpans are
/// accepted as given.
/// </summary>
public class LibraryOptions
{
    public TimeSpan HidCleanupDelay { get; set; }
    public TimeSpan HidReconnectDelay { get; set; }
    public bool HidFlushStructuresOnEnumError { get; set; }
    /// <summary>
    /// Both presets use a 25 ms poll rate and a 125 ms read timeout, so one read timeout spans 125
    /// / 25 = 5 poll intervals.
    /// </summary>
    public TimeSpan HidMonitorPollRate { get; set; }
    public TimeSpan HidMonitorReadTimeout { get; set; }

    /// <summary>
    /// Each read of this expression-bodied property builds a new instance, so mutating its result
    /// never changes later reads of Default.
    /// </summary>
    public static LibraryOptions Default => new LibraryOptions
    {
        HidCleanupDelay = TimeSpan.FromMilliseconds(250),
        HidReconnectDelay = TimeSpan.FromSeconds(1),
        HidMonitorPollRate = TimeSpan.FromMilliseconds(25),
        HidMonitorReadTimeout = TimeSpan.FromMilliseconds(125),

        HidFlushStructuresOnEnumError = false
    };

    /// <summary>
    /// Matches Default except for the cleanup delay, which is doubled from 250 ms to 500 ms, and
    /// for flushing on enumeration errors, which is turned on.
    /// </summary>
    public static LibraryOptions DockerLinuxStretch => new LibraryOptions
    {
        HidCleanupDelay = TimeSpan.FromMilliseconds(500),
        HidReconnectDelay = TimeSpan.FromSeconds(1),
        HidMonitorPollRate = TimeSpan.FromMilliseconds(25),
        HidMonitorReadTimeout = TimeSpan.FromMilliseconds(125),

        HidFlushStructuresOnEnumError = true
    };
}
