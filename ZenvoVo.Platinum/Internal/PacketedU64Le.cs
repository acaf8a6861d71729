/*
 * Holds an optional 64-bit unsigned value that is null when absent. A null value serializes to an
 * empty array, and the interface view reads it as 0.
 */
using System;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Internal;

public struct PacketedU64Le : IParseable, IPacketedValue<ulong>
{
    public ulong? Value { get; set; }

    ulong IPacketedValue<ulong>.Value => Value.GetValueOrDefault();

    public byte[] Serialize() => Value?.ToBytesLe() ?? Array.Empty<byte>();

    /// <summary>
    /// Compares the nullable values, so two absent values are equal.
    /// </summary>
    public override bool Equals(object obj) => obj is PacketedU64Le test && Value == test.Value;

    /// <inheritdoc />
    public override int GetHashCode() => Value.GetHashCode();
}

public class PacketedU64LeParser : BaseModelParser<PacketedU64Le>
{
    public override PacketedU64Le Parse(byte[] data)
    {
        // Fewer than 8 bytes yield default, whose Value is null. Bytes beyond the first 8 are
        // ignored.
        if (data is null or {Length: < 8})
            return default;
        // BitConverter reads in host byte order.
        var value = BitConverter.ToUInt64(data, 0);
        return new PacketedU64Le {Value = value};
    }
}
