using System.Text;

namespace ZenvoVo.Core.Format;

/// <summary>
/// How <see cref="StringExtensions.ToByteArray(string, ByteConversionTypes)"/> turns text into bytes.
/// </summary>
public enum ByteConversionTypes
{
    /// <summary>One byte per character (its low 8 bits), so the length never changes.</summary>
    ExactSize,
    /// <summary>ASCII encoding.</summary>
    ASCIIValue,
    /// <summary>ASCII encoding followed by a zero byte.</summary>
    ASCIIIz
}

public static class FormatExtensions
{
    /// <summary>
    /// Each byte as an ASCII character, joined with <paramref name="separator"/>.
    /// </summary>
    public static string ByteArrayToASCIIString(this byte[] data, string separator)
        => string.Join(separator, data.Select(b => (char)b));

    public static string StripNonPrintableChars(this string text)
        => new(text.Where(c => c is >= ' ' and <= '~').ToArray());
}
