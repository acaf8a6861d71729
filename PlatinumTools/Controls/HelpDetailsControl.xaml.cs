/*
 * A user control whose code-behind only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PlatinumTools.Controls;

public partial class HelpDetailsControl : UserControl
{
    public HelpDetailsControl()
    {
        InitializeComponent();
    }
}
