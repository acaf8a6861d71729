/*
 * Queues one command that writes a SensorProfile to the device and returns the ServerResponse
 * result as Execute gives it.
 */
using System;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
///     Application to store the validation sensor profile on the device.
/// </summary>
internal class CalSetValProfileApp : CalApp<ServerResponse>
{
    public CalSetValProfileApp(
        IPlatinumBulkDevice device,
        AsyncLock asyncLock,
        SensorProfile profile,
        TimeSpan? timeout,
        int? retries
    )
        : base(device, asyncLock, timeout, retries)
    {
        // profile.Serialize runs only when the queued command executes, so changes made to the
        // profile after construction but before execution are what gets sent.
        AddCommand(() => Execute(new AppCommand(ModuleId)
        {
            AppId = (short)AppMode.SetValProfile,
            State = ProtoState.Idle,
            Payload = profile.Serialize()
        })
        );
    }

    public override string ToString()
    {
        return nameof(CalSetValProfileApp);
    }
}
