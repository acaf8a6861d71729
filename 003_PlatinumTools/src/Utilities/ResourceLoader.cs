using System.IO;

namespace PlatinumTools.Utilities;

public static class ResourceLoader
{
    private const string LicensesResource = "PlatinumTools.Resources.Licenses.txt";

    /// <summary>
    /// The open source licence texts embedded in the program; empty when none are embedded.
    /// </summary>
    public static string ReadLicensesText()
    {
        using var stream = typeof(ResourceLoader).Assembly.GetManifestResourceStream(LicensesResource);
        if (stream is null)
        {
            return string.Empty;
        }

        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
