using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Returns the table information from the device.
/// 
/// From Manual:
/// Host Request: 4d 80 14 09
/// Device Response (Case 1): Error code as described in section 2.1.7
/// </summary>
internal class ReadTableInfo : ConfigApp<TableInformation>
{
    /// <summary>
    /// ReadTableInfo class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public ReadTableInfo( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries ) : base(
        device, asyncLock, timeout, retries )
    {
        // Takes no payload, and the reply is parsed as table information.
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.ReadTableInfo,
            State = ProtoState.Idle,
            Payload = null
        } ) );
    }
}
