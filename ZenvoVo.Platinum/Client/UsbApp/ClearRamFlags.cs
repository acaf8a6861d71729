using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Clears the RAM flags
/// </summary>
internal class ClearRamFlags : ConfigApp<ServerResponse>
{
    /// <summary>
    /// ClearRamFlags class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public ClearRamFlags( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries )
        : base( device, asyncLock, timeout, retries )
    {
        // Takes no payload and clears the flags the device currently holds in RAM.
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.ClearRamFlags,
            State = ProtoState.Idle,
            Payload = null
        } ) );
    }
}
