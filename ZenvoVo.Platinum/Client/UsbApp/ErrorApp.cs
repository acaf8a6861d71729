using ZenvoVo.Core;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Error log application parent class.
/// </summary>
/// <typeparam name="T">The type of data that will be returned by the read or write command</typeparam>
// ReSharper disable once InconsistentNaming
internal class ErrorApp<T> : UsbApp<T>
    where T : IParseable, new()
{
    /// <summary>
    /// Module number for the error log; 1024 is 0x0400.
    /// </summary>
    protected const short ModuleId = 1024;

    /// <summary>
    /// ErrorApp class constructor.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    protected ErrorApp( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries )
        : base( device, asyncLock, ModuleId, timeout, retries ) { }

    /// <summary>
    /// Sub-commands for the error module
    /// </summary>
    // ReSharper disable once InconsistentNaming
    protected enum AppMode : short
    {
        /// <summary>
        /// Values follow in declaration order from zero and are sent as the sub-command id, so
        /// their order must not change.
        /// </summary>
        None = 0,
        GetErrorCount,
        ReadErrorEntryByIndex
    }
}
