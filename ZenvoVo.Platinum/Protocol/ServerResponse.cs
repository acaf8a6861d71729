/*
 * Holds an immutable reply: an acknowledgement, a payload type, a message code and a payload, with
 * ready-made values for success, timeout and error. Serialize writes the ack and type bytes, the
 * 16-bit code, a 16-bit payload length and then the payload; ServerResponseParser reads that same
 * layout back.
 */
using System;
using System.IO;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

public readonly struct ServerResponse : IParseable
{
    /// <summary>
    /// Header bytes only: ack 1, type 1, code 2, length 2.
    /// </summary>
    public const int ExpectedSize = 6;

    public readonly PlatinumAcks PlatinumAck;

    public readonly PayloadType PayloadType;

    public readonly ushort MessageCode;

    public readonly int PayloadLength;

    /// <remarks>
    /// payload should be interpreted based on the specified <see cref="PayloadType"/>
    /// </remarks>
    public readonly byte[] Payload;

    public static ServerResponse Success => new(PlatinumAcks.Ack, PayloadType.None, 0, null);

    public static ServerResponse Timeout => new(PlatinumAcks.Timeout, PayloadType.None, 0, null);

    public static ServerResponse Error => new(PlatinumAcks.Nak, PayloadType.None, 0, null);

    public ServerResponse(PlatinumAcks ack, PayloadType type, ushort messageCode, byte[] payload)
    {
        PlatinumAck = ack;
        PayloadType = type;
        MessageCode = messageCode;
        // A null payload becomes an empty array, so PayloadLength is 0 and Serialize and ToString
        // always get a non-null array.
        Payload = payload ?? Array.Empty<byte>();
        PayloadLength = Payload.Length;
    }

    public override string ToString()
    {
        // Text depends on how the payload is meant to be read, and an unrecognized PayloadType
        // gives "INVALID RESPONSE".
        return PayloadType switch
        {
            PayloadType.None => $"{PlatinumAck.GetEnumName()}.{MessageCode}",
            PayloadType.Raw => $"{PlatinumAck.GetEnumName()}.{MessageCode}: {Payload.ByteArrayToHexString(", ", false)}",
            PayloadType.Str => $"{PlatinumAck.GetEnumName()}.{MessageCode}: {Payload.GetString()}",
            _ => "INVALID RESPONSE"
        };
    }

    public byte[] Serialize()
    {
        using var ms = new MemoryStream();
        using var writer = new BinaryWriter(ms);

        writer.Write((byte)PlatinumAck);
        writer.Write((byte)PayloadType);
        writer.Write(MessageCode);

        // The length field is 16 bits wide to match the ReadUInt16 in ServerResponseParser.
        writer.Write((ushort)PayloadLength);
        writer.Write(Payload);
        return ms.ToArray();
    }
}
