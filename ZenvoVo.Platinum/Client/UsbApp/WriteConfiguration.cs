using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// From the manual - zenvovo-serial-protocol-manual-v1.13.pdf <br/>
/// Write to Config Command <br/>
/// Host Request: 4d 17 00 02 / LL LL LL LL <br/>
/// Device Response(Case 1): Error code as described in section 2.1.7Host Request: ack / xx xx xx xx
/// Send a maximum of 512 bytes at a time to transfer the updated configurations. The device will return error codes or
/// an ack for each received packet.
/// </summary>
internal class WriteConfiguration : ConfigApp<ServerResponse>
{
    /// <summary>
    /// WriteConfiguration class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    /// <param name="data">binary file with the configuration data</param>
    public WriteConfiguration( IPlatinumBulkDevice device, AsyncLock asyncLock, BinaryFile data, TimeSpan? timeout, int? retries )
        : base( device, asyncLock, timeout, retries )
    {
        // The total length is announced first as a packeted integer so the device knows how many
        // chunked bytes will follow.
        var packedSize = new PacketedInteger { Value = (uint)data.Length };

        // The size announcement must come before the chunked data, because the upload step relies
        // on the device already expecting it.
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.SetConfig,
            State = ProtoState.Idle,
            Payload = packedSize.Serialize()
        } ) );

        // Chunks are sent only after the SetConfig command, in 512-byte pieces, each of which must
        // be acked.
        AddCommand( () => BuildUploadCommand( data.GetData() ) );
    }
}
