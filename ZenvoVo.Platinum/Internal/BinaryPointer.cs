/*
 * Holds an offset/size pair that serializes to 8 bytes: Offset, then Size, each little-endian.
 */
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Internal;

internal class BinaryPointer : IParseable
{
    public uint Offset { get; set; }
    public uint Size { get; set; }

    /// <inheritdoc />
    public byte[] Serialize()
    {
        // For example, Offset 0x12345678 gives bytes 78 56 34 12, followed by Size in the same
        // order.
        return new[]
               {
                   (byte)(Offset & 0xFF), (byte)((Offset >> 8) & 0xFF), (byte)((Offset >> 16) & 0xFF),
                   (byte)((Offset >> 24) & 0xFF),
                   (byte)(Size & 0xFF), (byte)((Size >> 8) & 0xFF), (byte)((Size >> 16) & 0xFF),
                   (byte)((Size >> 24) & 0xFF)
               };
    }
}
