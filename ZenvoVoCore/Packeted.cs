using System.Buffers.Binary;
using System.Text;

namespace ZenvoVo.Core;

// Replies that carry one plain value. Every parser returns null for an empty payload (such as the
// reply to Open or Terminate), so callers can tell "no value" from a value.

/// <summary>
/// ASCII text, NUL bytes dropped.
/// </summary>
public class PacketedString : IParseable, IPacketedValue<string>
{
    public string Value { get; set; }
}

public class PacketedStringParser : BaseModelParser<PacketedString>
{
    public override PacketedString Parse(byte[] data)
        => data is { Length: > 0 } ? new PacketedString { Value = Encoding.ASCII.GetString(data).Replace("\0", "") } : null;
}

/// <summary>
/// One byte.
/// </summary>
public class PacketedByte : IParseable, IPacketedValue<byte>
{
    public byte? Value { get; set; }

    byte IPacketedValue<byte>.Value => Value.GetValueOrDefault();
}

public class PacketedByteParser : BaseModelParser<PacketedByte>
{
    public override PacketedByte Parse(byte[] data) => data is { Length: > 0 } ? new PacketedByte { Value = data[0] } : null;
}

/// <summary>
/// 16-bit little-endian number.
/// </summary>
public class PacketedShort : IParseable, IPacketedValue<ushort>
{
    public ushort Value { get; set; }
}

public class PacketedShortParser : BaseModelParser<PacketedShort>
{
    public override PacketedShort Parse(byte[] data)
        => data is { Length: >= 2 } ? new PacketedShort { Value = BinaryPrimitives.ReadUInt16LittleEndian(data) } : null;
}

/// <summary>
/// 32-bit number in network (big-endian) order; <see cref="PacketedIntegerLe"/> is the
/// little-endian form.
/// </summary>
public class PacketedInteger : IParseable
{
    public uint Value { get; set; }

    public byte[] Serialize()
    {
        var bytes = new byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(bytes, Value);
        return bytes;
    }
}

/// <summary>
/// 32-bit little-endian number.
/// </summary>
public class PacketedIntegerLe : IParseable, IPacketedValue<uint>
{
    public uint? Value { get; set; }

    uint IPacketedValue<uint>.Value => Value.GetValueOrDefault();
}

public class PacketedIntegerLeParser : BaseModelParser<PacketedIntegerLe>
{
    public override PacketedIntegerLe Parse(byte[] data)
        => data is { Length: >= 4 } ? new PacketedIntegerLe { Value = BinaryPrimitives.ReadUInt32LittleEndian(data) } : null;
}

/// <summary>
/// One byte, 1 for true.
/// </summary>
public class PacketedBool(bool value) : IParseable
{
    public bool? Value { get; set; } = value;
}
