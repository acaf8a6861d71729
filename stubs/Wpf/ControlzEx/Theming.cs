// Stand-in for ControlzEx's theming (the package is not served by NuGet here), written for this
// project from its callers, only the members PlatinumTools calls.
using System.Windows;
using System.Windows.Media;

namespace ControlzEx.Theming;

/// <summary>A named set of brushes that can be applied to an application.</summary>
public class Theme
{
    public Theme(string name, ResourceDictionary resources)
    {
        Name = name;
        Resources = resources;
    }

    public string Name { get; }

    public ResourceDictionary Resources { get; }
}

public class RuntimeThemeGenerator
{
    public static RuntimeThemeGenerator Current { get; } = new();

    /// <summary>
    /// Builds a theme from a base scheme ("Light" or "Dark") and an accent colour; null for any other
    /// scheme.
    /// </summary>
    public Theme? GenerateRuntimeTheme(string baseColorScheme, Color accentColor)
    {
        Color background, foreground;
        switch (baseColorScheme)
        {
            case "Light":
                (background, foreground) = (Colors.White, Colors.Black);
                break;
            case "Dark":
                (background, foreground) = (Color.FromRgb(0x25, 0x25, 0x25), Colors.White);
                break;
            default:
                return null;
        }

        // Text on the accent is black or white, whichever stands out more from the accent.
        double luminance = (0.299 * accentColor.R + 0.587 * accentColor.G + 0.114 * accentColor.B) / 255;
        var resources = new ResourceDictionary
        {
            ["MahApps.Brushes.Accent"] = Frozen(accentColor),
            ["MahApps.Brushes.IdealForeground"] = Frozen(luminance > 0.5 ? Colors.Black : Colors.White),
            ["MahApps.Brushes.ThemeBackground"] = Frozen(background),
            ["MahApps.Brushes.ThemeForeground"] = Frozen(foreground),
        };
        return new Theme($"{baseColorScheme}.{accentColor}", resources);
    }

    private static SolidColorBrush Frozen(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }
}

public class ThemeManager
{
    private readonly List<Theme> _themes = [];

    public static ThemeManager Current { get; } = new();

    /// <summary>Registers the theme; a theme of the same name registered before is kept instead.</summary>
    public Theme AddTheme(Theme theme)
    {
        Theme? known = _themes.Find(t => t.Name == theme.Name);
        if (known is not null) return known;
        _themes.Add(theme);
        return theme;
    }

    /// <summary>
    /// Puts the named theme's brushes into the application's resources in place of any other
    /// registered theme's; null, and nothing changed, when no theme has that name.
    /// </summary>
    public Theme? ChangeTheme(Application app, string themeName)
    {
        Theme? theme = _themes.Find(t => t.Name == themeName);
        if (theme is null) return null;
        foreach (Theme other in _themes) app.Resources.MergedDictionaries.Remove(other.Resources);
        app.Resources.MergedDictionaries.Add(theme.Resources);
        return theme;
    }
}
