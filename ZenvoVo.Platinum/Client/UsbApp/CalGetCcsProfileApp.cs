/*
 * Queues one command that requests the CCS profile for a constant current source, sends the source
 * as a single byte, and parses the reply payload into a CcsProfile.
 */
using System;
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
///     Application to retrieve the CCS profile associated with the provided source.
/// </summary>
internal class CalGetCcsProfileApp : CalApp<CcsProfile>
{
    public CalGetCcsProfileApp(
        IPlatinumBulkDevice device,
        ConstantCurrentSources source,
        AsyncLock asyncLock,
        TimeSpan? timeout,
        int? retries
    )
        : base(device, asyncLock, timeout, retries)
    {
        AddCommand(() =>
            {
                // Casting the enum to byte means only its low eight bits are sent.
                var result = Execute(new AppCommand(ModuleId)
                {
                    AppId = (short)AppMode.GetCcsProfile,
                    State = ProtoState.Idle,
                    Payload = new[] { (byte)source }
                });

                // The payload is parsed only on success, and any other result is returned with
                // Value left as Execute produced it.
                if (result.Result == ReturnCode.Success)
                {
                    var parser = ParserFactory
                        .Instance
                        .Create<CcsProfile>();

                    result.Value = parser.Parse(result.Response.Payload);
                }

                return result;
            }
        );
    }

    public override string ToString()
    {
        return nameof(CalGetCcsProfileApp);
    }
}
