/*
 * Queues one command that asks module 0x1100 for the current calibration status and returns the
 * reply typed as a NullPacketedBool.
 */
using System;
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
///     Application to get the current status of the calibration.
/// </summary>
internal class CalibrationStatusApp : CalApp<NullPacketedBool>
{
    public CalibrationStatusApp(
        IPlatinumBulkDevice device,
        AsyncLock asyncLock,
        TimeSpan? timeout,
        int? retries
    )
        : base(device, asyncLock, timeout, retries)
    {
        // The payload is null because the status request needs no arguments, and no parsing step
        // is added here.
        AddCommand(() => Execute(new AppCommand(ModuleId)
            {
                AppId = (short)AppMode.CalibrationStatus,
                State = ProtoState.Idle,
                Payload = null
            })
        );
    }

    public override string ToString()
    {
        return nameof(CalibrationStatusApp);
    }
}
