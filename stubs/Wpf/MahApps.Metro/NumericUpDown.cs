// Stand-in for MahApps.Metro's NumericUpDown (the package is not served by NuGet here), written for
// this project from its callers, only the members PlatinumTools calls.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MahApps.Metro.Controls;

/// <summary>
/// A number box with up/down buttons. The value stays between Minimum and Maximum; a cleared box
/// gives null. ValueChanged is raised whenever the value changes.
/// </summary>
public class NumericUpDown : UserControl
{
    private readonly TextBox _text = new() { MinWidth = 60, VerticalContentAlignment = VerticalAlignment.Center };
    private readonly StackPanel _buttons = new();
    private double? _value;
    private double _minimum = double.MinValue;
    private double _maximum = double.MaxValue;

    public NumericUpDown()
    {
        var up = new RepeatButton { Content = "▲", FontSize = 8, Padding = new Thickness(4, 0, 4, 0) };
        var down = new RepeatButton { Content = "▼", FontSize = 8, Padding = new Thickness(4, 0, 4, 0) };
        up.Click += (_, _) => Step(1);
        down.Click += (_, _) => Step(-1);
        _buttons.Children.Add(up);
        _buttons.Children.Add(down);
        DockPanel.SetDock(_buttons, Dock.Right);
        Content = new DockPanel { Children = { _buttons, _text } };

        _text.LostKeyboardFocus += (_, _) => Commit();
        _text.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) Commit();
            else if (e.Key == Key.Up) Step(1);
            else if (e.Key == Key.Down) Step(-1);
        };
    }

    public event RoutedPropertyChangedEventHandler<double?>? ValueChanged;

    public double? Value
    {
        get => _value;
        set
        {
            double? old = _value;
            _value = value is { } number ? Math.Max(_minimum, Math.Min(_maximum, number)) : null;
            _text.Text = _value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
            if (old != _value) ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double?>(old, _value));
        }
    }

    public double Minimum
    {
        get => _minimum;
        set { _minimum = value; Value = _value; }
    }

    public double Maximum
    {
        get => _maximum;
        set { _maximum = value; Value = _value; }
    }

    public bool IsReadOnly
    {
        get => _text.IsReadOnly;
        set { _text.IsReadOnly = value; _buttons.IsEnabled = !value; }
    }

    public bool HideUpDownButtons
    {
        get => _buttons.Visibility != Visibility.Visible;
        set => _buttons.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
    }

    private void Step(double by)
    {
        if (!IsReadOnly) Value = (_value ?? 0) + by;
    }

    /// <summary>Typed text becomes the value: empty gives null, text that is no number is undone.</summary>
    private void Commit()
    {
        if (string.IsNullOrWhiteSpace(_text.Text)) Value = null;
        else if (double.TryParse(_text.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double number)) Value = number;
        else Value = _value;
    }
}
