/*
 * Telemetry commands for module 0x0F00. TelemetryApp fixes the module id and the app ids, and each
 * subclass queues one idle-state command without setting Payload. TelReadAll parses its reply as a
 * TelemetryReport. TelClearAll and EraseAllTelemetryData send the clear-acceptance-data and
 * erase-all ids and expect only a ServerResponse.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp
{
    class TelemetryApp<T> : UsbApp<T> where T : IParseable, new()
    {
        protected const short ModuleId = 0x0F00;
        /// <summary>
        /// The constructor is protected, so only subclasses can create a telemetry app, each fixing
        /// its own result type T.
        /// </summary>
        protected TelemetryApp(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, ModuleId, timeout, retries)
        {
        }

        /// <summary>
        /// The enum is backed by short to match AppId, though each use still casts to short.
        /// </summary>
        protected enum AppMode : short
        {
            /// <summary>
            /// None is not sent by any app in this file.
            /// </summary>
            None = 0,
            ReadAll = 1,
            ClearAllAcceptanceData = 2,
            EraseAllTelemetryData = 3
        }

    }
    class TelReadAll : TelemetryApp<TelemetryReport>
    {
        public TelReadAll(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries)
        {

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.ReadAll, State = ProtoState.Idle };
                return Execute(appCommand);
            });

        }
    }

    class TelClearAll : TelemetryApp<ServerResponse>
    {
        public TelClearAll(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries)
        {

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.ClearAllAcceptanceData, State = ProtoState.Idle };
                return Execute(appCommand);
            });

        }
    }

    class EraseAllTelemetryData : TelemetryApp<ServerResponse>
    {
        public EraseAllTelemetryData(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries)
        {

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.EraseAllTelemetryData, State = ProtoState.Idle };
                return Execute(appCommand);
            });

        }
    }

}
