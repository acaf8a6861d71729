using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Reads the bill names from the device.
/// </summary>
internal class ReadBillNamesCommand : ConfigApp<BillNames>
{
    /// <summary>
    /// ReadBillNamesCommand class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public ReadBillNamesCommand( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries )
        : base( device, asyncLock, timeout, retries )
    {
        // Takes no payload, and the reply is parsed as bill names.
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.ReadBillNames,
            State = ProtoState.Idle
        } ) );
    }
}
