using System.Text.RegularExpressions;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum;

/// <summary>
/// A revision "major.minor.build". On the wire it is 8 bytes: major u16, minor u16, build i32,
/// little-endian (see <see cref="RevlevParser"/>). The default, 0.0.0, means "unknown".
/// Comparisons order by major, minor, then build; null is below every revision.
/// </summary>
public class Revlev : IParseable
{
    public Revlev()
    {
    }

    public Revlev(int major, int minor, int build)
    {
        Major = (ushort)major;
        Minor = (ushort)minor;
        Build = build;
    }

    /// <summary>
    /// Reads up to three numbers from text such as "0.121.0", "1.0" or "v1.2.3"; missing parts are 0.
    /// </summary>
    public Revlev(string text)
    {
        var parts = Regex.Matches(text ?? string.Empty, @"\d+").Select(m => int.Parse(m.Value)).ToArray();
        Major = (ushort)parts.ElementAtOrDefault(0);
        Minor = (ushort)parts.ElementAtOrDefault(1);
        Build = parts.ElementAtOrDefault(2);
    }

    public ushort Major { get; }
    public ushort Minor { get; }
    public int Build { get; }

    public static Revlev From(string text) => new(text);

    public bool IsDefault() => Major == 0 && Minor == 0 && Build == 0;

    public byte[] Serialize() => Major.ToBytesLe().Concat(Minor.ToBytesLe()).Concat(Build.ToBytesLe());

    private static int Compare(Revlev a, Revlev b)
    {
        if (a is null || b is null)
            return (a is null ? 0 : 1) - (b is null ? 0 : 1);
        return (a.Major, a.Minor, a.Build).CompareTo((b.Major, b.Minor, b.Build));
    }

    public static bool operator <(Revlev a, Revlev b) => Compare(a, b) < 0;
    public static bool operator >(Revlev a, Revlev b) => Compare(a, b) > 0;
    public static bool operator <=(Revlev a, Revlev b) => Compare(a, b) <= 0;
    public static bool operator >=(Revlev a, Revlev b) => Compare(a, b) >= 0;

    public override string ToString() => $"{Major}.{Minor}.{Build}";
}
