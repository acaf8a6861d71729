using System.Windows;
using System.Windows.Controls;
using NLog;
using PlatinumTools.Utilities;
using PlatinumTools.ViewModels;
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;
using static System.Windows.SystemParameters;

namespace PlatinumTools.Views;

using static Authorizer;

/// <summary>
/// Screen for viewing and editing the general device configuration.
/// </summary>
public partial class ConfigurationScreen : BaseConfigurationScreen, IDisposable
{
    // Logger for this class, can be used to write to a log file for debugging.
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// ConfigurationScreen Constructor, sets up the screen layout. The intitialize component method
    /// reads the XAML file and creates the UI elements.
    /// </summary>
    public ConfigurationScreen()
    {
        // DataContext is the screen itself, so bindings in the XAML resolve against this class's
        // properties, not a separate view model.
        InitializeComponent();
        DataContext = this;
        // Sizing runs after InitializeComponent because it sets the height of a named list box
        // from the XAML.
        SetScreenSize();
    }

    public override string Title => "Configuration";

    // The required minimum firmware version for this feature to work.
    public override Revlev MinimumFirmware => new();

    /// <summary>
    /// This blocks the UI thread on the access-level lookup through Result; the button appears only
    /// when the returned modes include the Fact flag.
    /// </summary>
    public override bool ShowUseLastConfigButton => GetAccessLevel(true).Result.HasFlag(ToolsModes.Fact);

    /// <summary>
    /// Reloads the configuration screen.
    /// </summary>
    /// <returns>The task that represents the asynchronous operation.</returns>
    protected override async Task Reload()
    {
        // Clear the list of configurable items.
        ConfigurableListBox.Items.Clear();
        // Add the general configurable rows to the list box.
        GetGeneralConfigurableRows().ToList().ForEach(x => ConfigurableListBox.Items.Add(x));
    }

    /// <summary>
    /// Sets the help text for a specific configuration option.
    /// </summary>
    /// <param name="label">The label of the configuration option.</param>
    /// <param name="description">The help text to be displayed.</param>
    protected override void SetHelp(string label, string description)
    {
        // Set the content of the HelpLabel to the provided label.
        HelpLabel.Content = label;

        // Set the text of the HelpText to the provided description.
        HelpText.Text = description;
    }

    /// <summary>
    /// Sets the size of the screen based on the work area dimensions.
    /// </summary>
    private void SetScreenSize()
    {
        // WorkArea is the primary screen's usable area, excluding the taskbar, in
        // device-independent units.
        var width = WorkArea.Width;
        var height = WorkArea.Height;

        // Either dimension below the threshold caps the list at 400 units, e.g. a 1920x1040 area
        // keeps the default height while 1600x1040 is capped.
        if(width < 1920 || height < 1005) ConfigurableListBox.Height = 400;
    }

    // Event to allow scrolling of ConfigurableListBox
    private void ConfigurableListBox_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    { if (sender is UIElement element) element.HandleMouseWheelScroll(e); }

    /// <summary>
    /// Toggles the visibility of the busy overlay.
    /// </summary>
    /// <param name="show">True to show the overlay, false to hide it.</param>
    protected override void ToggleBusyOverlay(bool show)
    { BusyOverlay.Visibility = show ? Visibility.Visible : Visibility.Hidden; }

    public void Dispose()
    { }
}
