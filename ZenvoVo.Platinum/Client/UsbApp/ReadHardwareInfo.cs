using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Client.UsbApp;

// From the manual:
// MCU card
// Host Request: 4D 80 14 0A
// Device Response(Case 1):
//                 "LL LL" 2 bytes Version e.g.“PTA-1500-MCU-REV-1-0-0-2019-02-15”
//                 "TT TT TT TT" 4 DWORD value for up time in seconds
                    
/// <summary>
/// Returns the MCU card hardware information from the device.
/// </summary>
internal class ReadHardwareInfo : ConfigApp<HardwareInformation>
{
    /// <summary>
    /// ReadHardwareInfo class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public ReadHardwareInfo( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries )
        : base( device, asyncLock, timeout, retries )
    {
        // Takes no payload, and the reply is parsed as hardware information.
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.ReadHardwareInfo,
            State = ProtoState.Idle,
            Payload = null
        } ) );
    }
}
