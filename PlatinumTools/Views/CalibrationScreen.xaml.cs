using System.Windows;
using PlatinumTools.ViewModels;
using ZenvoVo.Core;
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;

namespace PlatinumTools.Views;

/// <summary>
/// Interaction logic for CalibrationScreen.xaml
/// </summary>
public partial class CalibrationScreen : AbstractScreen
{
    /// <summary>
    /// The view model for the calibration screen.
    /// </summary>
    private readonly CalibrationScreenViewModel _viewModel;

    /// <summary>
    /// Initializes a new instance of the <see cref="CalibrationScreen"/> class.
    /// </summary>
    public CalibrationScreen()
    {
        // Initialize the components of the CalibrationScreen.
        InitializeComponent();
        // Create a new instance of the view model, passing the BreadcrumbBar.
        _viewModel = new CalibrationScreenViewModel(BreadcrumbBar);
        // Set the data context of the view to the view model.
        DataContext = _viewModel;
    }

    /// <summary>
    /// Gets the title of the screen.
    /// </summary>
    public override string Title => Properties.Resources.CALIBRATION;

    /// <summary>
    /// Gets a value indicating whether the default button should be shown.
    /// </summary>
    public override bool ShowDefaultButton => false;

    /// <summary>
    /// Gets a value indicating whether the apply button should be shown.
    /// </summary>
    public override bool ShowApplyButton => false;

    /// <summary>
    /// Gets a value indicating whether the read button should be shown.
    /// </summary>
    public override bool ShowReadButton => false;

    /// <summary>
    /// Gets a value indicating whether the screen can be read-only.
    /// </summary>
    public override bool CanBeReadonly => false;

    /// <summary>
    /// Gets a value indicating whether the "use last config" button should be shown.
    /// </summary>
    public override bool ShowUseLastConfigButton => false;

    /// <summary>
    /// Gets the required permission level for this screen.
    /// </summary>
    public override ToolsModes RequiredPermissionLevel => ToolsModes.Svc;

    /// <summary>
    /// Gets the supported application modes for this screen.
    /// </summary>
    public override AppModes SupportedAppModes => AppModes.Application;

    /// <summary>
    /// Gets the required minimum firmware version for this feature to work.
    /// </summary>
    public override Revlev MinimumFirmware => new();

    /// <summary>
    /// Handles the event when the screen is entered.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    public override Task<ScreenResult> OnScreenEnterAsync()
    {
        // Restart the calibration process in the view model.
        _viewModel.Restart();
        // Set the focus to the start button.
        StartButton.Focus();
        // Return a success result.
        return Task.FromResult(ScreenResult.Success);
    }

    /// <summary>
    /// Handles the click event of the restart button.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void Restart_Click(object sender, RoutedEventArgs e)
    {
        // Restart the calibration process in the view model.
        _viewModel.Restart();
        // Set the focus to the start button.
        StartButton.Focus();
    }

    /// <summary>
    /// Handles the click event of the begin calibration button.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void BeginCalibration_Click(object sender, RoutedEventArgs e)
    {
        // Start the calibration process in the view model.
        // This is done asynchronously, so the return value is not awaited.
        _ = Task.Run(_viewModel.BeginCalibrationAsync);
    }

    /// <summary>
    /// Handles the click event of the erase telemetry button.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private async void EraseTelemetryButton_Click(object sender, RoutedEventArgs e)
    {
        // Get the selected device from the connection manager and convert it to a PlatinumAcceptor object.
        PlatinumAcceptor? device = ConnectionManager.Instance?.SelectedDevice?.GetPlatinumAcceptor();
        // Start with a failure result.
        var result = ReturnCode.ErrorUnknown;

        // Check if the device is not null.
        if (device is not null)
        {
            // Erase the telemetry on the device and get the result.
            result = await device.EraseTelemetryAsync();
        }

        // Check if the result is not OK.
        if (result != ReturnCode.Ok)
        {
            // Show an error message if the result is not OK.
            MessageBox.Show("Failed to erase telemetry", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            // Returning here keeps the success box from appearing after a failure; a missing
            // device also ends up here because the result starts as ErrorUnknown.
            return;
        }

        // Show a success message if the result is OK.
        MessageBox.Show("Telemetry erased", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
    }
}
