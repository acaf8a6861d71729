/*
 * Converts parsed INI data to JSON through a nested dictionary of section name to key to typed
 * value. It iterates data.Sections only.
 */
using System.Collections.Generic;
using IniParser;
using IniParser.Model;
using Newtonsoft.Json;

namespace ZenvoVo.Platinum.Internal.Ini;

internal static class IniExtensions
{
    private static IDictionary<string, Dictionary<string, object>> ToDictionary(this IniData data)
    {
        var o = new Dictionary<string, Dictionary<string, object>>();
        foreach (var section in data.Sections)
        {
            var sect = new Dictionary<string, object>(section.Properties.Count);
            foreach (var prop in section.Properties)
            {
                // Each value is tried as a bool first, then as an int, and otherwise kept as a
                // string. So "true" becomes true, "42" becomes 42, and "4.2" stays a string. With
                // a "pass"→"true" translation, "pass" ends up as JSON true.
                if (bool.TryParse(prop.Value, out var direct))
                    sect.Add(prop.Key, direct);
                else if (int.TryParse(prop.Value, out var val))
                    sect.Add(prop.Key, val);
                else
                    sect.Add(prop.Key, prop.Value);
            }

            o.Add(section.Name, sect);
        }

        return o;
    }

    public static string ToJson(this IniData data) => JsonConvert.SerializeObject(data.ToDictionary());
}
