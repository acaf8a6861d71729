using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Command for testing the serial connection
/// </summary>
internal class PingApp : UsbApp<FirmwareInfo>
{
    /// <summary>
    /// Module number for ping, 0x0B00.
    /// </summary>
    private const short ModuleId = 2816;
    
    /// <summary>
    /// PingApp class constructor.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public PingApp( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries ) : base(
        device, asyncLock, ModuleId, timeout, retries )
    {
        // Uses the Ping state with AppId 0 instead of an Idle sub-command.
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = 0,
            State = ProtoState.Ping
        } ) );
    }
}
