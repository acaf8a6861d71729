/*
 * Provides the base for the calibration apps, each of which sends commands to module 0x1100 with
 * an AppMode value as the AppId and queues them through AddCommand. BuildProfileReader adds a
 * chunked reader for full calibration profiles, and the stored-profile and last-collected-profile
 * apps build on it.
 */
using System;
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
///     Base class for the calibration apps.
/// </summary>
internal class CalApp<T> : UsbApp<T> where T : IParseable, new()
{
    protected const short ModuleId = 0x1100;

    protected CalApp(
        IPlatinumBulkDevice device,
        AsyncLock asyncLock,
        TimeSpan? timeout,
        int? retries
    )
        : base(device, asyncLock, ModuleId, timeout, retries) { }

    /// <summary>
    /// Each value is sent on the wire as an AppCommand AppId, so changing one changes the request
    /// the device receives. The two sensor-profile modes are obsolete at error level, which makes
    /// any reference to them a compile error while 0x2 and 0x3 stay in the enum.
    /// </summary>
    protected enum AppMode : short
    {
        None = 0x0,
        GetStoredProfile = 0x1,
#pragma warning disable CS0618 // Type or member is obsolete
        [Obsolete("Sensor profiles are deprecated", /*error: */ true)]
        GetSensorProfile = 0x2,
        [Obsolete("Sensor profiles are deprecated", /*error: */ true)]
        SetSensorProfile = 0x3,
#pragma warning restore CS0618 // Type or member is obsolete
        ExecuteFullCal = 0x4,
        ReadFullIni = 0x5,
        GetOasProfile = 0x6,
        GetCcsProfile = 0x7,
        GetValProfile = 0x8,
        SetValProfile = 0x9,
        CalibrateValArray = 0xA,
        CollectCalibrationProfile = 0xB,
        ReadLastCollectedProfile = 0xC,
        CalibrationStatus = 0xD,
        CalibrationControl = 0xE
    }

    /// <summary>
    /// Reads a CalProfile in chunks: each request carries a serialized BinaryPointer with an offset
    /// and size, and each reply is appended to a buffer of CalProfile.ExpectedSizeBytes. Parsing
    /// happens only once exactly that many bytes have arrived. A non-success reply returns its own
    /// code, and an empty payload returns ExceptionRaised; in both cases Value is null.
    /// </summary>
    protected AppResult<CalProfile> BuildProfileReader(AppMode mode)
    {
        var pointer = new BinaryPointer
        {
            Size = 512
        };

        CalProfile profile = null;
        var data = new byte[CalProfile.ExpectedSizeBytes];
        var read = 0;
        var remaining = data.Length;
        var result = ReturnCode.Success;

        while (true)
        {
            var response = Execute(
                new AppCommand(ModuleId)
                {
                    AppId = (short)mode,
                    State = ProtoState.Idle,
                    Payload = pointer.Serialize()
                }
            );

            if (response.Result != ReturnCode.Success)
            {
                result = response.Result;
                break;
            }

            if (response.Response.Payload == null || response.Response.PayloadLength == 0)
            {
                result = ReturnCode.ExceptionRaised;
                break;
            }

            Array.Copy(response.Response.Payload!, 0, data, read, response.Response.PayloadLength);
            read += response.Response.PayloadLength;
            remaining -= response.Response.PayloadLength;

            if (read == CalProfile.ExpectedSizeBytes)
            {
                profile = ParserFactory.Instance.Create<CalProfile>().Parse(data);
                break;
            }

            // For a 1200-byte profile with full replies, the reads are 512 bytes at offset 0 and
            // 512 at offset 512, then Size shrinks to min(176, 512) = 176 for the final read at
            // offset 1024.
            pointer.Offset += (uint)response.Response.PayloadLength;

            pointer.Size = (uint)Math.Min(
                    remaining,
                    pointer.Size
            );
        }

        return new AppResult<CalProfile>
        {
            Result = result,
            Value = profile
        };
    }
}
