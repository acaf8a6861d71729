/*
 * Serializes a request as a bool, a width byte and a ushort sample count, which comes to 4 bytes
 * in BinaryWriter's little-endian layout.
 */
using System.IO;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Internal;

internal readonly struct ValidationRequest : IParseable
{
    public readonly bool PrintToCli;
    public readonly byte VarWidth;
    public readonly ushort SampleCount;

    public ValidationRequest(bool printToCli, byte varWidth, ushort sampleCount)
    {
        PrintToCli = printToCli;
        VarWidth = varWidth;
        SampleCount = sampleCount;
    }

    public byte[] Serialize()
    {
        using var buffer = new MemoryStream();
        using var writer = new BinaryWriter(buffer);
        // The product is an int, so even 255 × 65535 cannot overflow. A zero width or zero count
        // produces an empty array.
        var dataLen = SampleCount * VarWidth;
        if (dataLen <= 0)
            return buffer.ToArray();

        writer.Write(PrintToCli);
        writer.Write(VarWidth);
        writer.Write(SampleCount);
        // For example, (true, 4, 100) serializes to 01 04 64 00.
        return buffer.ToArray();
    }
}
