/*
 * Writes the bill disable list as one SetBillDisableList request on the configuration module; the
 * masks are enumerated once here and serialized back to back.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;

namespace ZenvoVo.Platinum.Client.UsbApp;

internal class SetBillDisableList : ConfigApp<ServerResponse>
{
    /// <summary>
    /// SetBillDisableList class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public SetBillDisableList( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, IEnumerable<BillIdEnableMask> billEnableMasks )
        : base( device, asyncLock, timeout, retries )
    {
        var payload = new List<byte>();

        foreach( var billEnableMask in billEnableMasks )
        {
            payload.AddRange( billEnableMask.Serialize() );
        }

        // Whole zero blocks are added until there are at least 72 bytes; longer input is sent as
        // is, and the total can pass 72 if the count doesn't land on it exactly.
        while( payload.Count < 72 )
        {
            payload.AddRange( new byte[ BillIdEnableMask.Size ] );
        }

        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.SetBillDisableList,
            State = ProtoState.Idle,
            Payload = payload.ToArray()
        } ) );
    }
}
