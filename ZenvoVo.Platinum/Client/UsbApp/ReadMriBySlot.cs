/*
 * Asks the device for the string held for one slot: a GetMriBySlot request on the configuration
 * module carries the slot number, and the reply payload is parsed into a PacketedString.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

internal class ReadMriBySlot : ConfigApp<PacketedString>
{
    /// <summary>
    /// ReadMriBySlot class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public ReadMriBySlot( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, byte slot )
        : base( device, asyncLock, timeout, retries )
    {
        AddCommand( () =>
        {
            // The payload is exactly one byte, so slot numbers range from 0 to 255.
            var payload = new[] { slot };

            AppResult<PacketedString> appResult = Execute( new AppCommand( ModuleId )
            {
                AppId = (short)AppMode.GetMriBySlot,
                State = ProtoState.Idle,
                Payload = payload
            } );

            // The parsed string overwrites whatever Value Execute set, and this runs regardless of
            // Result.
            IParseAs<PacketedString> parser = ParserFactory.Instance.Create<PacketedString>();
            appResult.Value = parser.Parse( appResult.Response!.Payload );

            return appResult;
        } );
    }
}
