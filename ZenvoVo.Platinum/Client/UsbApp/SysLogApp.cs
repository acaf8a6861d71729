/*
 * Base for the system-log apps. It passes module id 0x0300 to UsbApp for every command and defines
 * the GetEntry and ReadMessage app ids used by the log-entry apps.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;

namespace ZenvoVo.Platinum.Client.UsbApp
{
    abstract class SysLogApp<T> : UsbApp<T> where T : IParseable, new()
    {
        protected const short ModuleId = 0x0300;
        protected SysLogApp(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, ModuleId, timeout, retries) {
        }

        protected enum AppMode
        {
            GetEntry = 1,
            ReadMessage = 2
        }

    }

}
