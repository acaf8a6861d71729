namespace PlatinumTools.Utilities;

public static class FirmwareConverter
{
    /// <summary>
    /// Names the country build of a configuration. 255 is the value a configuration holds when no
    /// country build was set; no table of the other numbers is known, so they are shown as numbers.
    /// </summary>
    public static string ConvertByteToCountry(byte countryBuild)
    {
        return countryBuild == byte.MaxValue ? "Unknown country build" : $"Country build {countryBuild}";
    }
}
