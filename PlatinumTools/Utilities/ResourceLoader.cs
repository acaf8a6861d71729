using System.IO;

namespace PlatinumTools.Utilities;

public static class ResourceLoader
{
    private const string LicensesResource = "PlatinumTools.Resources.Licenses.txt";

    /// <summary>
    /// The open source licence texts embedded in the program.
    /// </summary>
    public static string ReadLicensesText()
    {
        using var stream = typeof(ResourceLoader).Assembly.GetManifestResourceStream(LicensesResource)!;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
