using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Upload firmware to the device.
///
/// Host Request: 4d 20 00 05 / LL LL LL LL
/// Device Response (Case 1): Error code as listed in prod firmware
/// Host Request: ack / xx xx xx xx
/// </summary>
internal class UploadFirmware : ConfigApp<ServerResponse>
{
    /// <summary>
    /// Upload firmware constructor.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    /// <param name="file">firmware file</param>
    public UploadFirmware( IPlatinumBulkDevice device, AsyncLock asyncLock, BinaryFile file, TimeSpan? timeout, int? retries )
        : base( device, asyncLock, timeout, retries )
    {
        // The firmware length is announced before the data, in the same way as for a configuration
        // write.
        var size = new PacketedInteger { Value = ( uint ) file.Length };

        // This command must run first, because the device acks each chunk only after it has been
        // told the total size.
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.UploadFirmware,
            State = ProtoState.Idle,
            Payload = size.Serialize()
        } ) );

        // The file is streamed in 512-byte chunks, and the first missing ack or short write stops
        // the upload.
        AddCommand( () => BuildUploadCommand( file.GetData() ) );
    }
}
