/*
 * Sends a SensorMonitor command whose payload is the given monitor serialized. Serialize runs
 * inside the lambda, so it reflects the monitor's state when the command runs, not when the app is
 * built.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp
{
    internal class SensorMonitorApp : ScanApp<ServerResponse>
    {
        public SensorMonitorApp(IPlatinumBulkDevice device, SensorMonitor monitor,AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries) {

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.SensorMonitor, State = ProtoState.Idle, Payload = monitor.Serialize() };
                return Execute(appCommand);
            });

        }
    }
}
