using System.Buffers.Binary;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using ZenvoVo.Core.Format;

namespace ZenvoVo.Core;

/// <summary>
/// Byte, array and enum helpers shared by the device libraries. <c>Le</c>/<c>Be</c> name the byte order.
/// </summary>
public static class Extensions
{
    public static byte[] ToBytesLe(this ushort value)
    {
        var bytes = new byte[2];
        BinaryPrimitives.WriteUInt16LittleEndian(bytes, value);
        return bytes;
    }

    public static byte[] ToBytesLe(this uint value)
    {
        var bytes = new byte[4];
        BinaryPrimitives.WriteUInt32LittleEndian(bytes, value);
        return bytes;
    }

    public static byte[] ToBytesLe(this int value) => ((uint)value).ToBytesLe();

    public static byte[] ToBytesLe(this ulong value)
    {
        var bytes = new byte[8];
        BinaryPrimitives.WriteUInt64LittleEndian(bytes, value);
        return bytes;
    }

    public static byte[] ToBytesBe(this short value)
    {
        var bytes = new byte[2];
        BinaryPrimitives.WriteInt16BigEndian(bytes, value);
        return bytes;
    }

    /// <summary>
    /// Bytes 0-1 as a big-endian number: { 0x01, 0x00 } is 256.
    /// </summary>
    public static ushort BigEndianToUshort(this byte[] data) => BinaryPrimitives.ReadUInt16BigEndian(data);

    /// <summary>
    /// A new array holding <paramref name="first"/> then <paramref name="second"/>.
    /// </summary>
    public static byte[] Concat(this byte[] first, byte[] second) => [.. first, .. second];

    /// <summary>
    /// Consecutive pieces of <paramref name="size"/> elements; the last one holds the rest.
    /// </summary>
    public static IEnumerable<T[]> Split<T>(this T[] data, int size) => data.Chunk(size);

    public static T[] Slice<T>(this T[] data, int index, int length) => data.AsSpan(index, length).ToArray();

    /// <summary>
    /// Text of a fixed-width, NUL-padded ASCII field: it ends at the first NUL and keeps only
    /// printable characters.
    /// </summary>
    public static string GetPrintableString(this byte[] data)
        => Encoding.ASCII.GetString(data.TakeWhile(b => b != 0).ToArray()).StripNonPrintableChars();

    public static string GetString(this byte[] data) => Encoding.UTF8.GetString(data);

    /// <summary>
    /// "0x01 0x0A" by default; without the prefix "01 0A".
    /// </summary>
    public static string ByteArrayToHexString(this byte[] data, string separator = " ", bool prefix = true)
        => string.Join(separator, data.Select(b => (prefix ? "0x" : "") + b.ToString("X2")));

    /// <summary>
    /// The <see cref="EnumMemberAttribute"/> value of the member, else its name.
    /// </summary>
    public static string GetEnumName(this Enum value)
    {
        var name = value.ToString();
        var member = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
        return member?.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? name;
    }
}

public static class StringExtensions
{
    public static byte[] ToByteArray(this string text) => text.ToByteArray(ByteConversionTypes.ASCIIValue);

    public static byte[] ToByteArray(this string text, ByteConversionTypes conversion) => conversion switch
    {
        ByteConversionTypes.ExactSize => text.Select(c => (byte)c).ToArray(),
        ByteConversionTypes.ASCIIIz => [.. Encoding.ASCII.GetBytes(text), 0],
        _ => Encoding.ASCII.GetBytes(text)
    };
}
