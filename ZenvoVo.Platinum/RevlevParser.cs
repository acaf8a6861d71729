/*
 * Parses an 8-byte revision reply into a Revlev from two 16-bit values and one 32-bit value. For
 * null or any other length it returns a default Revlev.
 */
using ZenvoVo.Core;

namespace ZenvoVo.Platinum;

internal class RevlevParser : BaseModelParser<Revlev>
{
    public override Revlev Parse(byte[] data)
    {
        if (data == null)
        {
            return new Revlev();
        }

        if (data.Length != 8)
        {
            return new Revlev();
        }

        using var stream = new MemoryStream(data);
        using var reader = new BinaryReader(stream);
        var cpuRev = reader.ReadUInt16();
        var hardwareRev = reader.ReadUInt16();
        var appRev = reader.ReadInt32();

        return new Revlev(cpuRev, hardwareRev, appRev);
    }
}
