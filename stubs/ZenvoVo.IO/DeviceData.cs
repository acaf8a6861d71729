// Stand-in for the memory of the simulated acceptor: reads SimulatedAcceptor.txt, the plain data
// file that holds what the device reports by itself. The file's own header describes its format.
using System.Text;
using System.Text.RegularExpressions;

namespace ZenvoVo.IO;

/// <summary>
/// The entries of the data file by name; a name given more than once holds a list.
/// </summary>
internal class DeviceData
{
    public const string FileName = "SimulatedAcceptor.txt";

    private readonly Dictionary<string, List<List<byte>>> _entries = [];

    public DeviceData(string path)
    {
        var lines = File.ReadAllLines(path);
        List<byte> value = null;
        for (var i = 0; i < lines.Length; i++)
        {
            var line = lines[i];
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith('#')) continue;
            if (char.IsWhiteSpace(line[0]))
            {
                Append(value, line);
                continue;
            }

            var colon = line.IndexOf(':');
            var name = line[..colon].Trim();
            if (!_entries.TryGetValue(name, out var list)) _entries[name] = list = [];
            list.Add(value = []);
            if (line[(colon + 1)..].Trim() != "<<")
            {
                Append(value, line[(colon + 1)..]);
                continue;
            }
            // Text up to ">>"; the device ends its lines with CR.
            while (lines[++i] != ">>") value.AddRange(Encoding.ASCII.GetBytes(lines[i] + "\r"));
        }
    }

    /// <summary>Hex bytes, "HEX*N" (those bytes N times) or "quoted ASCII text".</summary>
    private static void Append(List<byte> value, string text)
    {
        foreach (Match token in Regex.Matches(text, "\"([^\"]*)\"|\\S+"))
        {
            if (token.Groups[1].Success)
            {
                value.AddRange(Encoding.ASCII.GetBytes(token.Groups[1].Value));
                continue;
            }
            var parts = token.Value.Split('*');
            var bytes = Convert.FromHexString(parts[0]);
            for (var n = parts.Length > 1 ? int.Parse(parts[1]) : 1; n > 0; n--) value.AddRange(bytes);
        }
    }

    public byte[] this[string name] => [.. _entries[name][0]];

    public List<byte[]> All(string name) => _entries[name].Select(v => v.ToArray()).ToList();
}
