using System.IO;
using Newtonsoft.Json;

namespace PlatinumTools.Utilities;

public static class FileExtensions
{
    public static bool IsJsonFile(this string path)
    {
        return string.Equals(Path.GetExtension(path), ".json", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reads the JSON file through a stream rather than loading the whole text first.
    /// </summary>
    public static T? DeserializeFileAsStream<T>(this string path)
    {
        using var reader = new StreamReader(path);
        using var jsonReader = new JsonTextReader(reader);
        return JsonSerializer.CreateDefault().Deserialize<T>(jsonReader);
    }
}
