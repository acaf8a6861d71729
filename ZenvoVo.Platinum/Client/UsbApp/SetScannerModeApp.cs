/*
 * Sets the scanner mode by sending a SetScannerMode command to the scan module. The payload is one
 * byte holding the mode's numeric value, and the result is the device's ServerResponse.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp
{
    internal class SetScannerModeApp : ScanApp<ServerResponse>
    {
        public SetScannerModeApp(IPlatinumBulkDevice device, ScannerMode mode, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries) {

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.SetScannerMode, State = ProtoState.Idle, Payload = new byte[] { (byte)mode } };
                return Execute(appCommand);
            });

        }
    }
}
