/*
 * Provides a tri-state bool whose Value is null when absent. The parser maps a single byte of 1 to
 * true and any other single byte to false; any other length, or null, gives null.
 */
using ZenvoVo.Core;
using ZenvoVo.IO;

namespace ZenvoVo.Platinum.Internal;

public class NullPacketedBool : PacketedBool
{
    public NullPacketedBool() : base(false) => Value = null;
}

public class NullPacketedBoolParser : BaseModelParser<NullPacketedBool>
{
    public override NullPacketedBool Parse(byte[] data) =>
        data is {Length: 1}
            ? new NullPacketedBool {Value = data[0] == 1}
            : new NullPacketedBool();
}
