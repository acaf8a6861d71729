/*
 * Writes and reads fixed-width ASCII string fields, padding the written bytes with zeros up to the
 * field width.
 */
using System;
using System.IO;
using System.Text;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Internal;

public static class BinaryExtensions
{
    public static void WriteNullPaddedString(this BinaryWriter writer, string str, int length)
    {
        Ensure.IsNotNull(nameof(writer), writer);
        Ensure.IsNotNull(nameof(str), str);
        Ensure.IsValid(nameof(length), length > 0);

        // Only since we can't know how many bytes some encoding uses for one char.
        if (!string.IsNullOrEmpty(str))
            Ensure.IsValid(nameof(str), str.Length <= length);

        // The output is always exactly length bytes, and unused trailing bytes stay zero. For
        // example, "AB" with length 4 is written as 41 42 00 00.
        var @out = new byte[length];
        // ASCII gives one byte per char, so the length check above also bounds the byte count.
        var buf = string.IsNullOrEmpty(str) ? Array.Empty<byte>() : Encoding.ASCII.GetBytes(str);

        Array.Copy(buf, @out, Math.Min(@out.Length, buf.Length));
        writer.Write(@out);
    }

    public static string ReadNullPaddedString(this BinaryReader reader, int length)
    {
        Ensure.IsNotNull(nameof(reader), reader);
        Ensure.IsValid(nameof(length), length > 0);

        // Consumes length bytes, so the stream position matches the field width used by the
        // writer.
        return reader.ReadBytes(length).GetPrintableString();
    }
}
