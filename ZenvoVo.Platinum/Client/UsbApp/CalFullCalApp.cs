/*
 * Queues one command that asks module 0x1100 to run a full calibration, with the serialized
 * CalibrationConfig as the payload and the ServerResponse result returned as Execute gives it.
 */
using System;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
///     Application to run a full calibration on the device.
/// </summary>
internal class CalFullCalApp : CalApp<ServerResponse>
{
    public CalFullCalApp(
        IPlatinumBulkDevice device,
        CalibrationConfig config,
        AsyncLock asyncLock,
        TimeSpan? timeout,
        int? retries
    )
        : base(device, asyncLock, timeout, retries)
    {
        // config.Serialize runs when the queued lambda executes, not at construction, so the
        // config's state at that moment is what gets sent.
        AddCommand(() =>
            Execute(new Command.AppCommand(ModuleId)
            {
                AppId = (short)AppMode.ExecuteFullCal,
                State = Command.ProtoState.Idle,
                Payload = config.Serialize()
            })
        );
    }

    public override string ToString()
    {
        return nameof(CalFullCalApp);
    }
}
