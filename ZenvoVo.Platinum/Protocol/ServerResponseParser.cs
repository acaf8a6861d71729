/*
 * Decodes the ServerResponse wire layout: the six header bytes, then as many payload bytes as the
 * length field gives. Null or short input returns the default struct, whose Payload is null,
 * rather than throwing.
 */
using System.IO;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

internal class ServerResponseParser : BaseModelParser<ServerResponse>
{
    public override ServerResponse Parse(byte[] data)
    {
        if (data == null || data.Length < ServerResponse.ExpectedSize)
        {
            return default;
        }

        using var ms = new MemoryStream(data);
        using var reader = new BinaryReader(ms);

        var ack = (PlatinumAcks)reader.ReadByte();
        var payloadType = (PayloadType)reader.ReadByte();
        var messageCode = reader.ReadUInt16();

        var payloadLength = reader.ReadUInt16();
        // ReadBytes returns fewer bytes if the data ends early, so a truncated payload gives a
        // shorter Payload instead of an exception. Bytes past the stated length are ignored.
        var payload = reader.ReadBytes(payloadLength);

        return new ServerResponse(ack, payloadType, messageCode, payload);
    }
}
