using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Scan application parent class.
/// </summary>
/// <typeparam name="T">The type of data that will be returned by the read or write command</typeparam>
// ReSharper disable once InconsistentNaming
internal class ScanApp<T> : UsbApp<T>
    where T : IParseable, new()
{
    /// <summary>
    /// Error codes for the scan module, numbered from zero in declaration order.
    /// </summary>
    public enum ErrorCode : short
    {
        None = 0,
        FeatureDisabled,
        UnknownApp,
        BadArgs,
        InvalidPayloadLength,
        ResourceUnavailable
    }
    
    /// <summary>
    /// Module number for scan commands, 0x0900.
    /// </summary>
    protected const short ModuleId = 2304;

    /// <summary>
    /// ScanApp class constructor.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    protected ScanApp( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries )
        : base( device, asyncLock, ModuleId, timeout, retries ) { }

    /// <summary>
    /// Sub-commands for the scan module
    /// </summary>
    // ReSharper disable once InconsistentNaming
    protected enum AppMode : short
    {
        /// <summary>
        /// Values are sent as the sub-command id, so their declaration order must stay as it is,
        /// including the Deprecated slot.
        /// </summary>
        None = 0,
        StandardDataCollection,
        SuperScanMode,
        Deprecated,
        ReadBarcodeTimeData,
        DcModeConfig,
        ForceDcModeBillInsert,
        SensorMonitor,
        SetScannerMode,
        MoveTachs,
        GetTachLogCount,
        ReadTachLog,
        ReadBarcodeValData,
        ReadTachLogEpoch,
        ReadScanMetrics,
        SetValidationData,
        SetBarcodeValidationData,
        MockScan,
        GetValidationDebugErrorLog,
        GetTpackClassCount,
        GetResultHistoryCount,
        GetResultHistory,
        SetGhostMode,
        CycleStackerMotor,
        ToggleValId
    }
}
