using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PlatinumTools.Utilities;

public static class UiExtensions
{
    /// <summary>
    /// Scrolls the element's list by the wheel and marks the event handled, so the combo boxes and
    /// numeric boxes in its rows do not take the wheel for themselves.
    /// </summary>
    public static void HandleMouseWheelScroll(this UIElement element, MouseWheelEventArgs e)
    {
        var scrollViewer = FindScrollViewer(element);
        if (scrollViewer is null)
        {
            return;
        }

        // The list's own scroll viewer takes the wheel as it would without rows in the way.
        scrollViewer.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
        {
            RoutedEvent = UIElement.MouseWheelEvent,
            Source = scrollViewer
        });
        e.Handled = true;
    }

    private static ScrollViewer? FindScrollViewer(DependencyObject element)
    {
        if (element is ScrollViewer scrollViewer)
        {
            return scrollViewer;
        }

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
        {
            var found = FindScrollViewer(VisualTreeHelper.GetChild(element, i));
            if (found is not null)
            {
                return found;
            }
        }

        return null;
    }
}
