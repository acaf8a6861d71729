/*
 * Queues one command that starts a calibration of the validation array and returns the
 * ServerResponse result as Execute gives it.
 */
using System;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
///     Application to run a calibration of the validation array.
/// </summary>
internal class CalibrateValArrayApp : CalApp<ServerResponse>
{
    public CalibrateValArrayApp(
        IPlatinumBulkDevice device,
        bool save,
        AsyncLock asyncLock,
        TimeSpan? timeout,
        int? retries
    )
        : base(device, asyncLock, timeout, retries)
    {
        // save is encoded as a one-byte payload, 1 for true and 0 for false, and the bool is
        // captured at construction.
        AddCommand(() => Execute(new AppCommand(ModuleId)
            {
                AppId = (short)AppMode.CalibrateValArray,
                State = ProtoState.Idle,
                Payload = new[] { (byte)(save ? 1 : 0) }
            })
        );
    }

    public override string ToString()
    {
        return nameof(CalibrateValArrayApp);
    }
}
