using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Sets the desired flags in the RAM image of the associated configuration
/// </summary>
internal class SetRamFlags : ConfigApp<ServerResponse>
{
    /// <summary>
    /// SetRamFlags class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public SetRamFlags( IPlatinumBulkDevice device, RamFlagTarget target, RamFlags flags, AsyncLock asyncLock, TimeSpan? timeout, int? retries ) : base(
        device, asyncLock, timeout, retries )
    {
        // The payload is one target byte followed by the flags as a 32-bit little-endian value,
        // five bytes in all; for example, target 1 with flags 0x10 gives 01 10 00 00 00.
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.SetRamFlags,
            State = ProtoState.Idle,
            Payload = new[]{((byte)target)}.Concat( ((uint)flags).ToBytesLe() )
        } ) );
    }
}
