using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Sets the serial number on the device
/// </summary>
internal class SetSerialNumber : ConfigApp<ServerResponse>
{
    /// <summary>
    /// SetSerialNumber class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="serialNumber">serial number to write to the device string UTF-7</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public SetSerialNumber( IPlatinumBulkDevice device, string serialNumber, AsyncLock asyncLock, TimeSpan? timeout, int? retries )
        : base( device, asyncLock, timeout, retries )
    {
        // The bytes are converted once, when the command is built, so they are not recomputed on
        // each execution.
        byte[] snBytes = serialNumber.ToByteArray();
        
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.SetSerialNumber,
            State = ProtoState.Idle,
            Payload = snBytes
        } ) );
    }
}
