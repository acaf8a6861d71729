/*
 * Sends one ReadFullIni request to module 0x1100 with no payload.
 */
using System;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
///     Application to read a full calibration statistics from the device.
/// </summary>
internal class CalReadFullIni : CalApp<CalibrationResult>
{
    public CalReadFullIni(
        IPlatinumBulkDevice device,
        AsyncLock asyncLock,
        TimeSpan? timeout,
        int? retries
    )
        : base(device, asyncLock, timeout, retries)
    {
        // Execute's result for CalibrationResult is returned directly, because this class adds no
        // parsing step of its own.
        AddCommand(() =>
            Execute(new Command.AppCommand(ModuleId)
            {
                AppId = (short)AppMode.ReadFullIni,
                State = Command.ProtoState.Idle
            })
        );
    }
}
