using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Reads the slot count as a single packeted byte.
/// </summary>
internal class ReadSlotCount : ConfigApp<PacketedByte>
{
    /// <summary>
    /// ReadSlotCount class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public ReadSlotCount( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries ) : base(
        device, asyncLock, timeout, retries )
    {
        AddCommand( () =>
        {
            AppResult<PacketedByte> appResult = Execute( new AppCommand( ModuleId )
            {
                AppId = (short)AppMode.GetSlotCount,
                State = ProtoState.Idle
            } );

            IParseAs<PacketedByte> parser = ParserFactory.Instance.Create<PacketedByte>();
            // The response is parsed here rather than relying on the base result.
            appResult.Value = parser.Parse( appResult.Response!.Payload );

            return appResult;
        } );
    }
}
