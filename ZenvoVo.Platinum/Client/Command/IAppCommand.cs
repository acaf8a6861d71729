/*
 * Read-only view of the fields AppCommand serializes, in the order they follow the length in its
 * frame header.
 */
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Client.Command
    {
    internal interface IAppCommand : IParseable
        {
        short ApiVersion { get; }

        short ModuleAddress { get; }

        ProtoState State { get; }

        short AppId { get; }

        byte[] Payload { get; }
        }
    }
