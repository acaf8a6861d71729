using System;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
///     Application to retrieve the calibration profile most recently collected by the device.
/// </summary>
internal class CalGetLastProfileApp : CalApp<CalProfile>
{
    public CalGetLastProfileApp(
        IPlatinumBulkDevice device,
        AsyncLock asyncLock,
        TimeSpan? timeout,
        int? retries
    )
        : base(device, asyncLock, timeout, retries)
    {
        // Shares the chunked reader and differs only in the mode sent.
        AddCommand(() => BuildProfileReader(AppMode.ReadLastCollectedProfile));
    }

    public override string ToString()
    {
        return nameof(CalGetLastProfileApp);
    }
}
