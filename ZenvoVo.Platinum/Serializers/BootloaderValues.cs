using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Serializers;

/// <summary>
/// Bytes of a bootloader reply shown as upper-case hex text, e.g. the unique id "0A1B2C".
/// </summary>
public class PacketedHexString : IParseable
{
    public string Value { get; set; }
}

public class PacketedHexStringParser : BaseModelParser<PacketedHexString>
{
    public override PacketedHexString Parse(byte[] data) => new() { Value = Convert.ToHexString(data ?? []) };
}

/// <summary>
/// Outcome of a bootloader command that returns no data.
/// </summary>
public class ParseableReturnCode : IParseable
{
    public ReturnCode Value { get; set; }
}

/// <summary>
/// Only replies whose status is success are parsed, so the value is <see cref="ReturnCode.Success"/>.
/// </summary>
public class ParseableReturnCodeParser : BaseModelParser<ParseableReturnCode>
{
    public override ParseableReturnCode Parse(byte[] data) => new() { Value = ReturnCode.Success };
}
