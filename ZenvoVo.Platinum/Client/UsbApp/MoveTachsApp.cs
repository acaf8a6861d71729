/*
 * Sends a MoveTachs command to the scan module with the requested tach count as its payload and
 * parses the reply as an integer.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;

namespace ZenvoVo.Platinum.Client.UsbApp
{
    internal class MoveTachsApp : ScanApp<PacketedIntegerLe>
    {
        public MoveTachsApp(IPlatinumBulkDevice device, int tachs, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries) {

            // The cast keeps only the low 16 bits, so 70000 becomes 4464 and -1 becomes 65535. The
            // payload is built once, at construction.
            var payload = ((ushort)tachs).ToBytesLe(); // Keep as unsigned 16 bit.

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.MoveTachs, State = ProtoState.Idle, Payload = payload };
                return Execute(appCommand);
            });

        }
    }
}
