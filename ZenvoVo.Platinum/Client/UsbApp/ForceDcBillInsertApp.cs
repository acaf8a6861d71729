/*
 * Wraps a single idle-state AppCommand carrying the ForceDcModeBillInsert app id and no payload in
 * a ScanApp whose result is a ServerResponse. The lambda passed to AddCommand builds and executes
 * the command only when it is invoked.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp
{
    internal class ForceDcBillInsertApp : ScanApp<ServerResponse>
    {
        public ForceDcBillInsertApp(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries) {

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.ForceDcModeBillInsert, State = ProtoState.Idle, Payload = null };
                return Execute(appCommand);
            });

        }
    }
}
