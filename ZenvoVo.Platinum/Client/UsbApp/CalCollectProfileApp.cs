using System;
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
///     This application will collect data from the sensors and compute the calibration profile
///     for the device. This profile will then be returned for use in performing scans.
///
///     The data collected by the device can then be read using the <see cref="CalGetLastProfileApp"/>
///     application. By default the device will save this new profile to the calibration database,
///     just as performing a full calibration using the <see cref="CalFullCalApp"/> application.
/// </summary>
internal class CalCollectProfileApp : CalApp<ServerResponse>
{
    /// <summary>
    /// The profile type is sent as a single byte, so its enum values must fit in 0 to 255.
    /// </summary>
    public CalCollectProfileApp(
        IPlatinumBulkDevice device,
        CalProfileType profileType,
        AsyncLock asyncLock,
        TimeSpan? timeout,
        int? retries
    )
        : base(device, asyncLock, timeout, retries)
    {
        var payload = new[] { (byte)profileType };

        // The payload array is built once in the constructor, so the same bytes are sent each time
        // the command runs.
        AddCommand(() => Execute(
            new AppCommand(ModuleId)
            {
                AppId = (short)AppMode.CollectCalibrationProfile,
                State = ProtoState.Idle,
                Payload = payload
            }
        ));
    }

    public override string ToString()
    {
        return nameof(CalCollectProfileApp);
    }
}
