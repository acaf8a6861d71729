// Stand-in for MahApps.Metro (not served by NuGet here), written for this project from its callers,
// only the members PlatinumTools calls: the window type its main window derives from, and the XAML
// namespace its XAML uses for it.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls;

/// <summary>A plain window that takes its background and text colour from the applied theme.</summary>
public class MetroWindow : Window
{
    public MetroWindow()
    {
        SetResourceReference(BackgroundProperty, "MahApps.Brushes.ThemeBackground");
        SetResourceReference(ForegroundProperty, "MahApps.Brushes.ThemeForeground");
    }
}
