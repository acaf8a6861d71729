/*
 * Queues one command that requests the OAS profile for a gain and parses the reply payload into a
 * CalOasProfile when the device reports success.
 */
using System;
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
///     Application to retrieve the OAS profile associated with the provided gain.
/// </summary>
internal class CalGetOasProfileApp : CalApp<CalOasProfile>
{
    public CalGetOasProfileApp(
        IPlatinumBulkDevice device,
        byte gain,
        AsyncLock asyncLock,
        TimeSpan? timeout,
        int? retries
    )
        : base(device, asyncLock, timeout, retries)
    {
        AddCommand(() =>
            {
                // The gain byte is sent unchanged, so this class accepts any value from 0 to 255.
                var result = Execute(new AppCommand(ModuleId)
                {
                    AppId = (short)AppMode.GetOasProfile,
                    State = ProtoState.Idle,
                    Payload = new byte[] { gain }
                });

                // The payload is parsed only on success, and any other result keeps whatever Value
                // Execute returned.
                if (result.Result == ReturnCode.Success)
                {
                    var parser = ParserFactory
                        .Instance
                        .Create<CalOasProfile>();

                    result.Value = parser.Parse(result.Response.Payload);
                }

                return result;
            }
        );
    }
}
