using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Reads the number of error entries on the device
/// </summary>
internal class ErrorGetCount : ErrorApp<PacketedShort>
{
    /// <summary>
    /// ErrorGetCount class constructor.
    /// There is no payload for this command.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public ErrorGetCount( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries ) : base(
        device, asyncLock, timeout, retries )
    {
        // Takes no payload, and the reply is a 16-bit count.
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.GetErrorCount,
            State = ProtoState.Idle
        } ) );
    }
}
