using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Core;
using ZenvoVo.Core.Format;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Reads the bootloader revision from the device.
/// </summary>
internal class ReadBootloaderRevision : ConfigApp<Revlev>
{
    /// <summary>
    /// ReadBootloaderRevision class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public ReadBootloaderRevision( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries )
        : base( device, asyncLock, timeout, retries )
    {
        // Takes no payload, and the reply is parsed as a revision.
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.ReadBootloaderRevision,
            State = ProtoState.Idle
        } ) );
    }
}
