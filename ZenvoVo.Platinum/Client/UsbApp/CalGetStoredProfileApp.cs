using System;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
///     Application to retrieve the calibration profile stored on the device reporting their
///     start and target voltages as set in NVRAM.
/// <remarks>
///     This app supports sequential reads for integral transaction abort-retry, as well as
///     chunked reads through the use of a binary data pointer.
/// </remarks>
/// </summary>
internal class CalGetStoredProfileApp : CalApp<CalProfile>
{
    /// <summary>
    /// Shares the chunked reader with CalGetLastProfileApp and differs only in the app mode sent.
    /// </summary>
    public CalGetStoredProfileApp(
        IPlatinumBulkDevice device,
        AsyncLock asyncLock,
        TimeSpan? timeout,
        int? retries
    )
        : base(device, asyncLock, timeout, retries)
    {
        AddCommand(() => BuildProfileReader(AppMode.GetStoredProfile));
    }

    public override string ToString()
    {
        return nameof(CalGetStoredProfileApp);
    }
}
