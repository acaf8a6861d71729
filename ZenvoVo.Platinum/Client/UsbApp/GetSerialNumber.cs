using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Returns the serial number of the dongle
/// </summary>
internal class GetSerialNumber : ConfigApp<PacketedString>
{
    /// <summary>
    /// GetSerialNumber class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public GetSerialNumber( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries ) : base(
        device, asyncLock, timeout, retries )
    {
        AddCommand( () =>
        {
            // No payload is sent; the serial number comes back in the response payload.
            AppResult<PacketedString> appResult = Execute( new AppCommand( ModuleId )
            {
                AppId = (short)AppMode.GetSerialNumber,
                State = ProtoState.Idle,
                Payload = null
            } );

            IParseAs<PacketedString> parser = ParserFactory.Instance.Create<PacketedString>();
            // The response is parsed here directly, and the null-forgiving operator assumes
            // Execute always sets Response.
            appResult.Value = parser.Parse( appResult.Response!.Payload );

            return appResult;
        } );
    }
}
