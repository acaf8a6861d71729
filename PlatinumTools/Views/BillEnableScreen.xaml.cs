using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using PlatinumTools.Models;
using PlatinumTools.Properties;
using PlatinumTools.ViewModels;
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;

namespace PlatinumTools.Views;

/// <summary>
/// Interaction logic for BillEnableScreen.xaml
/// </summary>
public partial class BillEnableScreen : AbstractScreen
{
    // Private field to hold the view model.
    private readonly BillEnableScreenViewModel _viewModel;

    // Constructor for the BillEnableScreen class.
    public BillEnableScreen()
    {
        // InitializeComponent must run before anything touches named elements from the XAML; the
        // view model here needs none of them, but the order keeps later additions safe.
        InitializeComponent();

        // The view model is built once per screen instance, so bill state read from the device
        // persists while the screen is reused until the next read.
        _viewModel = new BillEnableScreenViewModel();

        // Set the view model as the data context for the screen.
        DataContext = _viewModel;
    }

    // Title of the screen.
    public override string Title => Properties.Resources.BILLS;

    // Indicates whether the default button should be shown.
    public override bool ShowDefaultButton => true;

    // Indicates whether the apply button should be shown.
    public override bool ShowApplyButton => true;

    // Indicates whether the read button should be shown.
    public override bool ShowReadButton => true;

    // Indicates whether the screen can be read-only.
    public override bool CanBeReadonly => true;

    // Indicates whether the use last config button should be shown.
    public override bool ShowUseLastConfigButton => false;

    // The required permission level to use this screen.
    public override ToolsModes RequiredPermissionLevel => ToolsModes.User;

    // The required app mode to use this screen.
    public override AppModes SupportedAppModes => AppModes.Application;

    // The required minimum firmware version for this feature to work
    public override Revlev MinimumFirmware => new(0, 101, 0);

    // Event handler for when the screen is entered.
    public override async Task<ScreenResult> OnScreenEnterAsync()
    {
        // Call the ReadFromDevice method.
        return await ReadFromDevice();
    }

    // Asynchronous method to read from the device.
    public override async Task<ScreenResult> ReadFromDevice()
    {
        // Call the ReadBillsAsync method on the view model and convert the result to a screen result.
        return ReturnCodeToScreenResult(await _viewModel.ReadBillsAsync());
    }

    // Asynchronous method to write settings to the device.
    public override async Task<ScreenResult> WriteSettingsToDevice()
    {
        // Call the WriteBillAsync method on the view model and convert the result to a screen result.
        return ReturnCodeToScreenResult(await _viewModel.WriteBillAsync());
    }

    // Asynchronous method to write default settings to the device.
    public override async Task<ScreenResult> WriteDefaultSettings()
    {
        // Call the ApplyDefaultsAsync method on the view model and convert the result to a screen result.
        return ReturnCodeToScreenResult(await _viewModel.ApplyDefaultsAsync());
    }

    // Event handler for when the "Disable All" button is clicked.
    private void DisableAll_Click(object sender, RoutedEventArgs e)
    {
        // Get the BillEnable object from the button's tag.
        var billEnable = (BillEnable)((FrameworkElement)sender).Tag;
        // Disable all toggles for the BillEnable object.
        billEnable.LeftUpEnabled = false;
        // The sender's Tag must hold a BillEnable, or the cast above throws; each of the four
        // orientation flags is cleared so the bill is rejected in every direction.
        billEnable.RightUpEnabled = false;
        billEnable.LeftDownEnabled = false;
        billEnable.RightDownEnabled = false;
    }

    // Event handler for when the "Enable All" button is clicked.
    private void EnableAll_Click(object sender, RoutedEventArgs e)
    {
        // Get the BillEnable object from the button's tag.
        var billEnable = (BillEnable)((FrameworkElement)sender).Tag;
        // Enable all toggles for the BillEnable object.
        billEnable.LeftUpEnabled = true;
        // All four orientations are set together; the row's toggles are expected to update through
        // the BillEnable object rather than through the controls directly.
        billEnable.RightUpEnabled = true;
        billEnable.LeftDownEnabled = true;
        billEnable.RightDownEnabled = true;
    }
}
