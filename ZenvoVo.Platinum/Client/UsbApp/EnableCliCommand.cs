using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Sends an auth code that unlocks the device's command-line interface.
/// </summary>
internal class EnableCliCommand : ConfigApp<ServerResponse>
{
    /// <summary>
    /// EnableCliCommand class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public EnableCliCommand( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, byte[] authCode )
        : base( device, asyncLock, timeout, retries )
    {
        // Checked at construction, so a null code fails before anything is queued.
        Ensure.IsNotNull( nameof( authCode ), authCode );

        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.EnableCli,
            State = ProtoState.Idle,
            Payload = authCode
        } ) );
    }
}
