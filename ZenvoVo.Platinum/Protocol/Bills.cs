using System.Text;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

/// <summary>
/// Names of the bills the device knows, sent as NUL-terminated ASCII strings.
/// </summary>
public class BillNames : IParseable
{
    public List<string> Names { get; set; } = [];
}

public class BillNamesParser : BaseModelParser<BillNames>
{
    public override BillNames Parse(byte[] data) => new()
    {
        Names = Encoding.ASCII.GetString(data ?? []).Split('\0', StringSplitOptions.RemoveEmptyEntries).ToList()
    };
}

/// <summary>
/// A bill: its denomination and version, 2 bytes on the wire.
/// </summary>
public class BillId : IParseable
{
    public byte Denom { get; set; }
    public byte Version { get; set; }

    public byte[] Serialize() => [Denom, Version];
}

public class BillIdParser : NullableParseableParser<BillId>
{
    public override BillId Parse(byte[] data) => data is { Length: >= 2 } ? new BillId { Denom = data[0], Version = data[1] } : null;
}

/// <summary>
/// The orientations in which one bill is refused, 3 bytes on the wire: denomination, version,
/// then a flag per orientation (bit 0 left-up, 1 right-up, 2 left-down, 3 right-down).
/// </summary>
public class BillIdEnableMask
{
    public const int Size = 3;

    public byte Denom { get; set; }
    public byte Version { get; set; }
    public bool LuDisabled { get; set; }
    public bool RuDisabled { get; set; }
    public bool LdDisabled { get; set; }
    public bool RdDisabled { get; set; }

    public byte[] Serialize() =>
    [
        Denom, Version,
        (byte)((LuDisabled ? 1 : 0) | (RuDisabled ? 2 : 0) | (LdDisabled ? 4 : 0) | (RdDisabled ? 8 : 0))
    ];
}

/// <summary>
/// The bill disable list of the device.
/// </summary>
public class BillIdEnableMasks : IParseable
{
    public List<BillIdEnableMask> Masks { get; set; } = [];
}

/// <summary>
/// Reads consecutive 3-byte masks; all-zero entries are the list's padding and are left out.
/// </summary>
public class BillIdEnableMasksParser : BaseModelParser<BillIdEnableMasks>
{
    public override BillIdEnableMasks Parse(byte[] data) => new()
    {
        Masks = (data ?? []).Chunk(BillIdEnableMask.Size)
            .Where(e => e.Length == BillIdEnableMask.Size && e.Any(b => b != 0))
            .Select(e => new BillIdEnableMask
            {
                Denom = e[0], Version = e[1],
                LuDisabled = (e[2] & 1) != 0, RuDisabled = (e[2] & 2) != 0,
                LdDisabled = (e[2] & 4) != 0, RdDisabled = (e[2] & 8) != 0
            })
            .ToList()
    };
}
