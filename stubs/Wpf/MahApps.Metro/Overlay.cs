// Stand-in helper shared by the MahApps.Metro and MahApps.Metro.SimpleChildWindow stand-ins (the
// packages are not served by NuGet here): shows a panel over a window's content, in the window's
// adorner layer, the way both packages show their dialogs. Not a member PlatinumTools calls itself.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace MahApps.Metro.Controls;

internal sealed class Overlay : Adorner
{
    private readonly Grid _host = new();
    private readonly AdornerLayer _layer;

    private Overlay(UIElement target, AdornerLayer layer, UIElement panel, bool modal) : base(target)
    {
        _layer = layer;
        // A modal overlay dims the window and takes its clicks; otherwise clicks beside the panel
        // reach the window.
        if (modal) _host.Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
        KeyboardNavigation.SetTabNavigation(_host, KeyboardNavigationMode.Cycle);
        _host.Children.Add(panel);
        AddVisualChild(_host);
    }

    /// <summary>Puts the panel over the window's content until <see cref="Close"/>.</summary>
    internal static Overlay Show(Window window, UIElement panel, bool modal)
    {
        var target = (UIElement)window.Content;
        var layer = AdornerLayer.GetAdornerLayer(target)
                    ?? throw new InvalidOperationException("The window has no adorner layer to show the panel in.");
        var overlay = new Overlay(target, layer, panel, modal);
        layer.Add(overlay);
        return overlay;
    }

    internal void Close() => _layer.Remove(this);

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index) => _host;

    protected override Size MeasureOverride(Size constraint)
    {
        _host.Measure(AdornedElement.RenderSize);
        return AdornedElement.RenderSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        _host.Arrange(new Rect(finalSize));
        return finalSize;
    }
}
