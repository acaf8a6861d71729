/*
 * Looks up the string the device keeps for a given bill ID: one GetMriFromBillId request on the
 * configuration module carries the serialized BillId, and the reply payload is parsed into a
 * PacketedString.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

internal class ReadMriFromBillId : ConfigApp<PacketedString>
{
    /// <summary>
    /// ReadMriFromBillId class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public ReadMriFromBillId( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, BillId billId )
        : base( device, asyncLock, timeout, retries )
    {
        AddCommand( () =>
        {
            // The bill ID is serialized when the command runs, not when the app is built.
            var payload = billId.Serialize();

            AppResult<PacketedString> appResult = Execute( new AppCommand( ModuleId )
            {
                AppId = (short)AppMode.GetMriFromBillId,
                State = ProtoState.Idle,
                Payload = payload
            } );

            // Parsing Response's payload replaces the Value Execute returned, and it runs whatever
            // Result says.
            IParseAs<PacketedString> parser = ParserFactory.Instance.Create<PacketedString>();
            appResult.Value = parser.Parse( appResult.Response!.Payload );

            return appResult;
        } );
    }
}
