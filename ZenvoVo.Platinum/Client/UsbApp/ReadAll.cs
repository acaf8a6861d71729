using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Configuration;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Reads the device configuration from the device.
/// </summary>
internal class ReadAll : ConfigApp<ConfigurationBlob>
{
    /// <summary>
    /// ReadAll class constructor. Adds the execution code to the application.
    /// There is no payload for this command.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public ReadAll( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries ) : base(
        device, asyncLock, timeout, retries )
    {
        // Takes no payload, and the reply is parsed as a configuration blob.
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.GetConfig,
            State = ProtoState.Idle
        } ) );
    }
}
