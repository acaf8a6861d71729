// Stand-in for MahApps.Metro.SimpleChildWindow (not served by NuGet here), written for this project
// from its callers, only the members PlatinumTools calls, plus the title its child windows show.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using MahApps.Metro.Controls;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/simplechildwindow", "MahApps.Metro.SimpleChildWindow")]

namespace MahApps.Metro.SimpleChildWindow;

/// <summary>Content shown in a titled panel over a window by <see cref="ChildWindowManager"/>.</summary>
public class ChildWindow : ContentControl
{
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(ChildWindow));

    public string? Title
    {
        get => (string?)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>A modal child window dims the window beneath and takes its clicks.</summary>
    public bool IsModal { get; set; } = true;

    /// <summary>Lets the user drag the child window by its title bar.</summary>
    public bool AllowMove { get; set; }

    /// <summary>Lets Escape close the child window, as its close button does.</summary>
    public bool CloseByEscape { get; set; }
}

public static class ChildWindowManager
{
    /// <summary>
    /// How much of the window the overlay covers. This stand-in's window has no title bar of its
    /// own in its content, so both cover the whole content.
    /// </summary>
    public enum OverlayFillBehavior
    {
        WindowContent,
        FullWindow,
    }

    public static Task ShowChildWindowAsync(this Window window, ChildWindow dialog,
        OverlayFillBehavior overlayFillBehavior = OverlayFillBehavior.WindowContent)
        => window.ShowChildWindowAsync<object?>(dialog, overlayFillBehavior);

    /// <summary>
    /// Shows the child window over the window's content; the task ends when the user closes it, with
    /// the default result.
    /// </summary>
    public static Task<TResult> ShowChildWindowAsync<TResult>(this Window window, ChildWindow dialog,
        OverlayFillBehavior overlayFillBehavior = OverlayFillBehavior.WindowContent)
    {
        var done = new TaskCompletionSource<TResult>();
        var title = new TextBlock { Margin = new Thickness(10, 5, 10, 5), FontSize = 16, VerticalAlignment = VerticalAlignment.Center };
        title.SetBinding(TextBlock.TextProperty, new Binding(nameof(ChildWindow.Title)) { Source = dialog });
        var close = new Button { Content = "✕", Padding = new Thickness(8, 2, 8, 2), Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
        DockPanel.SetDock(close, Dock.Right);
        var header = new DockPanel { Children = { close, title } };
        header.SetResourceReference(Panel.BackgroundProperty, "MahApps.Brushes.Accent");
        header.SetResourceReference(TextElement.ForegroundProperty, "MahApps.Brushes.IdealForeground");
        close.SetResourceReference(Control.ForegroundProperty, "MahApps.Brushes.IdealForeground");
        DockPanel.SetDock(header, Dock.Top);
        var move = new TranslateTransform();
        var panel = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(20),
            BorderThickness = new Thickness(1),
            RenderTransform = move,
            Child = new DockPanel { Children = { header, dialog } },
        };
        panel.SetResourceReference(Border.BorderBrushProperty, "MahApps.Brushes.Accent");
        panel.SetResourceReference(Border.BackgroundProperty, "MahApps.Brushes.ThemeBackground");
        panel.SetResourceReference(TextElement.ForegroundProperty, "MahApps.Brushes.ThemeForeground");
        var overlay = Overlay.Show(window, panel, dialog.IsModal);

        void Close()
        {
            overlay.Close();
            done.TrySetResult(default!);
        }

        close.Click += (_, _) => Close();
        panel.Loaded += (_, _) => panel.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        if (dialog.CloseByEscape)
        {
            panel.PreviewKeyDown += (_, e) =>
            {
                if (e.Key != Key.Escape) return;
                e.Handled = true;
                Close();
            };
        }

        if (dialog.AllowMove)
        {
            Point? from = null;
            header.MouseLeftButtonDown += (_, e) => { from = e.GetPosition(window); header.CaptureMouse(); };
            header.MouseLeftButtonUp += (_, _) => { from = null; header.ReleaseMouseCapture(); };
            header.MouseMove += (_, e) =>
            {
                if (from is not { } start) return;
                Point now = e.GetPosition(window);
                move.X += now.X - start.X;
                move.Y += now.Y - start.Y;
                from = now;
            };
        }

        return done.Task;
    }
}
