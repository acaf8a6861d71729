using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Writes a whole entitlement to the device.
/// </summary>
internal class WriteEntitlement : ConfigApp<ServerResponse>
{
    /// <summary>
    /// WriteEntitlement class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public WriteEntitlement( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, Entitlement entitlement )
        : base( device, asyncLock, timeout, retries )
    {
        // The payload is built lazily, when the command executes.
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.WriteEntitlement,
            State = ProtoState.Idle,
            Payload = entitlement.Serialize()
        } ) );
    }
}
