using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Configuration;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Reads the default device configuration from the device.
/// </summary>
internal class ReadAllDefault : ConfigApp<ConfigurationBlob>
{
    /// <summary>
    /// ReadAllDefault class constructor. Adds the execution code to the application.
    /// There is no payload for this command.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public ReadAllDefault( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries ) : base(
        device, asyncLock, timeout, retries )
    {
        // Matches ReadAll except for the sub-command, which returns the factory defaults rather
        // than the live configuration.
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.GetDefaultConfig,
            State = ProtoState.Idle
        } ) );
    }
}
