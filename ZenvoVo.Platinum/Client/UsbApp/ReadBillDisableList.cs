using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

// 4D 80 14 0F (Host)
// Multiple 64 bit (8 bytes) Data packets, no response

internal class ReadBillDisableList : ConfigApp<BillIdEnableMasks>
{
    /// <summary>
    /// ReadBillDisableList class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public ReadBillDisableList( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries )
        : base( device, asyncLock, timeout, retries )
    {
        // Takes no payload, and the reply is parsed as bill enable masks.
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.GetBillDisableList,
            State = ProtoState.Idle
        } ) );
    }
}
