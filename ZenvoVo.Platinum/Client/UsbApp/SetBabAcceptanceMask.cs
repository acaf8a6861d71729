using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Sets the bill acceptance mask of one interface: the index byte, then the 16-bit mask
/// little-endian, one bit per bill.
/// </summary>
internal class SetBabAcceptanceMask : ConfigApp<ServerResponse>
{
    public SetBabAcceptanceMask( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, byte index, ushort mask )
        : base( device, asyncLock, timeout, retries )
    {
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.SetBabAcceptanceMask,
            State = ProtoState.Idle,
            Payload = new[] { index }.Concat( mask.ToBytesLe() ).ToArray()
        } ) );
    }
}
