using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Returns the bill id held in one slot.
/// </summary>
internal class ReadBillIdBySlot : ConfigApp<BillId>
{
    /// <summary>
    /// ReadBillIdBySlot class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public ReadBillIdBySlot( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, byte slot )
        : base( device, asyncLock, timeout, retries )
    {
        AddCommand( () =>
        {
            // The payload is the slot byte, and the reply is parsed by the base class as a BillId.
            return Execute( new AppCommand( ModuleId )
            {
                AppId = (short)AppMode.GetBillIdBySlot,
                State = ProtoState.Idle,
                Payload = new[] { slot }
            } );
        } );
    }
}
