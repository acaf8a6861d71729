/*
 * Integer setting treated as a bitmask, adding a bit count and per-bit labels that default to
 * empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace PlatinumTools.Models.Configuration;

public class BitmaskConfigurable : Configurable<int>
{
    public int BitCount            { get; init; }
    public IEnumerable<string> BitLabels { get; init; } = Enumerable.Empty<string>();
}
