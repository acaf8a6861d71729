/*
 * A child window that shows text the user can scroll, select and copy, but not edit. The
 * constructor sets DataContext to the window itself, so the XAML binds to Text, ContentTitle and
 * ContentFontSize. Text is init-only, so it is fixed when the window is created. The key handler
 * keeps the text unchanged by letting only navigation keys and copy shortcuts reach the box.
 */
using MahApps.Metro.SimpleChildWindow;
using System.Windows;
using System.Windows.Input;

namespace PlatinumTools.Controls;

public partial class CopyPasteTextControl : ChildWindow
{
    public CopyPasteTextControl()
    {
        InitializeComponent();
        DataContext = this;
    }

    public string Text { get; init; } = string.Empty;

    public string ContentTitle
    {
        get => (string)GetValue(ContentTitleProperty);
        set => SetValue(ContentTitleProperty, value);
    }

    public static readonly DependencyProperty ContentTitleProperty =
    DependencyProperty.Register("ContentTitle", typeof(string), typeof(CopyPasteTextControl));

    public double ContentFontSize
    {
        get => (double)GetValue(ContentFontSizeProperty);
        set => SetValue(ContentFontSizeProperty, value);
    }

    public static readonly DependencyProperty ContentFontSizeProperty =
    DependencyProperty.Register("ContentFontSize", typeof(double), typeof(CopyPasteTextControl));

    /// <summary>
    /// Marking a preview key event handled stops the TextBox from seeing it. So only the listed
    /// navigation keys and Ctrl+A or Ctrl+C get through. A plain A or C reaches the break and is
    /// swallowed like typing, Delete or Ctrl+V.
    /// </summary>
    private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Up:
            case Key.Down:
            case Key.Left:
            case Key.Right:
            case Key.PageUp:
            case Key.PageDown:
            case Key.Home:
            case Key.End:
                return;
            case Key.A:
            case Key.C:
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) return;
                break;
        }
        e.Handled = true;
    }
}
