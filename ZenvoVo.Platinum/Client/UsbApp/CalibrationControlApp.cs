/*
 * Queues one command that starts or stops calibration and returns the ServerResponse result as
 * Execute gives it.
 */
using System;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
///     Application to start or stop calibration.
/// </summary>
internal class CalibrationControlApp : CalApp<ServerResponse>
{
    public CalibrationControlApp(
        IPlatinumBulkDevice device,
        bool enable,
        AsyncLock asyncLock,
        TimeSpan? timeout,
        int? retries
    )
        : base(device, asyncLock, timeout, retries)
    {
        // enable is encoded as a one-byte payload, 1 for true and 0 for false, and the bool is
        // captured at construction.
        AddCommand(() => Execute(new AppCommand(ModuleId)
            {
                AppId = (short)AppMode.CalibrationControl,
                State = ProtoState.Idle,
                Payload = new[] { (byte)(enable ? 1 : 0) }
            })
        );
    }

    public override string ToString()
    {
        return nameof(CalibrationControlApp);
    }
}
