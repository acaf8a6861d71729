using System.Reflection;

namespace PlatinumTools.Utilities;

public static class AssemblyInformation
{
    /// <summary>
    /// The version of the assembly that holds the type, followed by the assembly name, e.g.
    /// "1.0.0 (PlatinumTools)".
    /// </summary>
    public static string GetAssemblySummary(Type type)
    {
        var assembly = type.Assembly;
        var name = assembly.GetName();
        var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                      ?? name.Version?.ToString();
        return $"{version} ({name.Name})";
    }
}
