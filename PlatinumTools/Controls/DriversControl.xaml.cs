using MahApps.Metro.SimpleChildWindow;

namespace PlatinumTools.Controls;
/// <summary>
/// Interaction logic for DriversControl.xaml
/// </summary>
public partial class DriversControl : ChildWindow
{
    /// <summary>
    /// Binds to itself so its XAML can reach the window's own members.
    /// </summary>
    public DriversControl()
    {
        InitializeComponent();
        DataContext = this;
    }

}
