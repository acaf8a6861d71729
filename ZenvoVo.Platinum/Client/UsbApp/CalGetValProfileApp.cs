/*
 * Queues one command that reads the validation sensor profile and parses the reply payload into a
 * SensorProfile when the device reports success.
 */
using System;
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
///     Application to retrieve the validation sensor profile stored on the device.
/// </summary>
internal class CalGetValProfileApp : CalApp<SensorProfile>
{
    public CalGetValProfileApp(
        IPlatinumBulkDevice device,
        AsyncLock asyncLock,
        TimeSpan? timeout,
        int? retries
    )
        : base(device, asyncLock, timeout, retries)
    {
        AddCommand(() =>
            {
                // The payload is null, so this request carries no selector, unlike the CCS and OAS
                // reads that send one byte.
                var result = Execute(new AppCommand(ModuleId)
                {
                    AppId = (short)AppMode.GetValProfile,
                    State = ProtoState.Idle,
                    Payload = null
                });

                // The payload is parsed only on success, and any other result is returned with
                // Value untouched by this lambda.
                if (result.Result == ReturnCode.Success)
                {
                    var parser = ParserFactory
                        .Instance
                        .Create<SensorProfile>();

                    result.Value = parser.Parse(result.Response.Payload);
                }

                return result;
            }
        );
    }

    public override string ToString()
    {
        return nameof(CalGetValProfileApp);
    }
}
