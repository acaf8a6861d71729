using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Reads an error entry from the device by its index
/// </summary>
internal class ErrorReadReport : ErrorApp<ErrorReport>
{
    /// <summary>
    /// ErrorReadReport class constructor.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    /// <param name="index">index of the error entry</param>
    public ErrorReadReport( IPlatinumBulkDevice device, AsyncLock asyncLock, int index, TimeSpan? timeout, int? retries )
        : base( device, asyncLock, timeout, retries )
    {
        // The index is truncated to 16 bits and sent little-endian, so 70000 wraps to 4464; for
        // example, index 5 is sent as 05 00.
        var payload = ( ( ushort )index ).ToBytesLe();
        
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.ReadErrorEntryByIndex,
            State = ProtoState.Idle,
            Payload = payload
        } ) );
    }
}
