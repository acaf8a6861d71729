/*
 * A control that shows HeaderText and StatusText, both dependency properties bound by its XAML
 * through the self-assigned DataContext. Because they are dependency properties, changes reach
 * bindings through the property system without PropertyChanged. No code in this class calls
 * NotifyPropertyChanged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PlatinumTools.Controls;

/// <summary>
/// Interaction logic for LookBusyControl.xaml
/// </summary>
public partial class LookBusyControl : UserControl
{
    public LookBusyControl()
    {
        InitializeComponent();
        DataContext = this;
    }

    public string HeaderText
    {
        get { return (string)GetValue(HeaderTextProperty); }
        set { SetValue(HeaderTextProperty, value); }
    }

    /// <summary>
    /// It is registered without metadata, so it defaults to null until a value is set.
    /// </summary>
    public static readonly DependencyProperty HeaderTextProperty =
        DependencyProperty.Register("HeaderText", typeof(string), typeof(LookBusyControl));

    public string StatusText
    {
        get { return (string)GetValue(StatusTextProperty); }
        set { SetValue(StatusTextProperty, value); }
    }

    public static readonly DependencyProperty StatusTextProperty =
        DependencyProperty.Register("StatusText", typeof(string), typeof(LookBusyControl));

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
