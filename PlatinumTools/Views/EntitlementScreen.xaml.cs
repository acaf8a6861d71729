using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NLog;
using PlatinumTools.Core.Events;
using PlatinumTools.Models;
using PlatinumTools.ViewModels;
using ZenvoVo.Core;
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Protocol;

namespace PlatinumTools.Views;

using static Authorizer;

/// <summary>
/// Represents the Entitlement Screen of the Platinum Tools application.
/// This screen allows users to view and manage entitlements.
/// </summary>
public partial class EntitlementScreen : AbstractScreen, IDisposable
{
    // Logger for logging information, errors, and debug messages.
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    // The view model for managing entitlements.
    private readonly EntitlementsScreenViewModel _viewModel;
    // A list to store references to the UI elements for each entitlement.
    private readonly List<UIElement> _entitlementControls = [];
    // The collection of entitlements loaded from the device.
    private IEnumerable<Entitlement>? _entitlements;

    /// <summary>
    /// Initializes a new instance of the EntitlementScreen class.
    /// </summary>
    public EntitlementScreen()
    {
        // The view model is created after InitializeComponent and becomes the DataContext, while
        // rows are built in code rather than bound.
        InitializeComponent();
        _viewModel = new EntitlementsScreenViewModel();
        DataContext = _viewModel;
    }

    /// <summary>
    /// Called when the screen is entered. Loads the entitlements from the device and updates the UI.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    public override async Task<ScreenResult> OnScreenEnterAsync()
    {
        // Any exception is logged and rethrown, so the caller still sees it; a device that is not
        // ready returns Failure without throwing.
        try
        {
            // Check if the device is ready.
            if (!_viewModel.IsDeviceReady())
            {
                // Return failure if the device is not ready.
                return ScreenResult.Failure;
            }

            // Load the entitlements from the device.
            await _viewModel.LoadEntitlements();
            // Get the loaded entitlements.
            _entitlements = _viewModel.GetEntitlements();
            // Clear the entitlement controls list.
            _entitlementControls.Clear();
            // Clear the entitlement list box.
            EntitleListBox.Items.Clear();
            // Add the entitlement rows to the list box.
            try
            {
                // Rows are rebuilt from the entitlement definitions and not from the loaded list,
                // and each row reads its value from the view model's EntitlementManager.
                GetGeneralEntitlementRows().ToList().ForEach(x => EntitleListBox.Items.Add(x));
            }
            catch (Exception e)
            {
                // Log the exception if there's an error adding the entitlement rows.
                Console.WriteLine(e);
                // The inner catch only writes to the console and rethrows, so the outer catch also
                // logs the same exception.
                throw;
            }

            // Return success if the entitlements are loaded successfully.
            return ScreenResult.Success;
        }
        catch (Exception e)
        {
            // Log the error if there's an exception while loading the entitlements.
            Log.Error("Failed to load entitlements: {0}", e);
            throw;
        }
    }

    /// <summary>
    /// Reads the entitlements from the device and updates the UI.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    public override async Task<ScreenResult> ReadFromDevice()
    {
        // Call OnScreenEnterAsync to read the entitlements from the device.
        return await OnScreenEnterAsync();
    }

    /// <summary>
    /// Gets the general entitlement rows as a collection of ListBoxItems.
    /// </summary>
    /// <returns>A collection of ListBoxItems representing the general entitlement rows.</returns>
    private IEnumerable<ListBoxItem> GetGeneralEntitlementRows()
    {
        // Create the entitlement rows and add them to a new list box item.
        return EntitlementDefition.GetEntitlementDefitions()
        .Where(x => x.Common.ShowInUI)
        .Select(CreateEntitledRow)
        .Select(x => new ListBoxItem { Content = x }).ToList();
    }

    /// <summary>
    /// The Apply button follows the view model's permission flag, and the numeric controls become
    /// read-only under the same flag, so users without permission can only view.
    /// </summary>
    public override string Title => "Entitlements";

    public override bool ShowDefaultButton => false;

    public override bool ShowApplyButton => _viewModel.HasPermission;

    public override bool ShowReadButton => true;

    public override bool CanBeReadonly => false;

    public override bool ShowUseLastConfigButton => false;

    public override ToolsModes RequiredPermissionLevel => ToolsModes.User;

    public override AppModes SupportedAppModes => AppModes.Application; 

    /// <summary>
    /// Writes the entitlements to the device and updates the UI.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    public override async Task<ScreenResult> WriteSettingsToDevice()
    {
        // Save the entitlements to the device and get the result.
        var result = await _viewModel.SaveEntitlements();

        // Failure raises a modal through the pub-sub manager instead of MessageBox, so the dialog
        // is shown by whoever handles ShowModalMessageEvent.
        if (result != ReturnCode.Ok)
        {
            // Show an error message if the entitlements failed to save.
            var msg = new ShowModalMessageEvent("Error", "Entitlements failed to save.", MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative);
            PubSubManager.Instance.Notify(msg);
            // Log the error.
            Log.Error("Failed to save entitlements: {0}", result);
            // Return a failure result.
            return ScreenResult.Failure;
        }

        // Show a success message if the entitlements were saved successfully.
        var success = new ShowModalMessageEvent("Success", "Entitlements saved successfully.", MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative);
        PubSubManager.Instance.Notify(success);
        // Return a success result.
        return ScreenResult.Success;
    }

    /// <summary>
    /// Entitlements need firmware 0.132.0 or later; the screen is not usable on older devices.
    /// </summary>
    public override Revlev MinimumFirmware => new Revlev(0, 132, 0);

    /// <summary>
    /// Sets the help text for a specific configuration option.
    /// </summary>
    /// <param name="label">The label of the configuration option.</param>
    /// <param name="description">The help text to be displayed.</param>
    private void SetHelp(string label, string description)
    {
        // Set the content of the HelpLabel to the provided label.
        HelpLabel.Content = label;

        // Set the text of the HelpText to the provided description.
        HelpText.Text = description;
    }

    /// <summary>
    /// Creates and adds a new row to the entitlement grid. This row displays the current value
    /// of an entitlement and allows the user to change it if they have permission to do so.
    /// </summary>
    /// <param name="rawEntitle">The raw entitlement data for this row.</param>
    private Grid CreateEntitledRow(EntitlementDefition rawEntitle)
    {
        // Define Grid that will hold the row.
        var row = new Grid
        {
            Margin = new Thickness(0, 5, 5, 5),
            Background = Brushes.White,
        };

        // Create 2 columns, one for the description text and one for the setting control.
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // The fixed 275-unit column must fit the numeric control plus the delete button when the
        // user has permission.
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(275) });

        // Evenly divide the columns vertically.
        row.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        // Set display elements.
        var labelMod = rawEntitle.Common.RequiredMode switch // <-- If we need to add '(Service Mode Required)' to the label
        {
            ToolsModes.Svc => rawEntitle.Common.Label + " (Service Mode Required)",
            ToolsModes.Fact => rawEntitle.Common.Label + " (Factory Mode Required)",
            ToolsModes.Dev => rawEntitle.Common.Label + " (Developer Mode Required)",
            _ => rawEntitle.Common.Label
        };

        // The mode suffix applies only to Svc, Fact or Dev exactly; any other value, including
        // combined flags, keeps the plain label.
        var entitledLabel = labelMod;

        // Show the required firmware revision to developers.
        if (GetCachedOrDefault().HasFlag(ToolsModes.Dev))
        {
            // The firmware suffix is added only for developer access and only when the definition
            // gives a required revision, e.g. "Limit (Service Mode Required) (v0.140.0+)".
            entitledLabel = rawEntitle.Common.RequiredFirmwareRevision == null ? entitledLabel : entitledLabel + $" (v{rawEntitle.Common.RequiredFirmwareRevision}+)";
        }

        // The label is left-aligned in the star-sized first column and takes the remaining width.
        var titleLabel = new Label
        {
            Content = entitledLabel,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 16,
        };

        // Column 0 holds the title and column 1 the control; the single row spans the whole
        // height.
        Grid.SetColumn(titleLabel, 0);

        // Only Numeric definitions are supported; any other definition type throws and aborts
        // building the whole list.
        UIElement configurable;

        if (_viewModel.HasPermission)
        {
            // StackPanel that  will contain the control & delete button.
            var sp = new StackPanel { Orientation = Orientation.Horizontal };

            configurable = rawEntitle switch
            {
                EntitlementDefition.Numeric numericConfigurable => CreateNumeric(numericConfigurable),
                _ => throw new ArgumentOutOfRangeException("Unknown configurable type.")
            };

            // The delete button is added only for users with permission, next to the control in a
            // horizontal panel.
            var deleteButton = CreateDeleteButton(rawEntitle.Common.EntitlementType);
            // Put the configurable and delete button in it's own stack panel.
            sp.Children.Add(configurable);
            sp.Children.Add(deleteButton);

            // The panel replaces the control as the element placed in column 1, so the column is
            // set on the panel and not on the inner control.
            configurable = sp;
        }
        else
        {
            // No need for a stack panel, just render the control.
            configurable = rawEntitle switch
            {
                EntitlementDefition.Numeric numericConfigurable => CreateNumeric(numericConfigurable),
                _ => throw new ArgumentOutOfRangeException("Unknown configurable type.")
            };
        }

        // Setting the column after the branch covers both the bare control and the panel.
        Grid.SetColumn(configurable, 1);

        // Set mouse events for user interaction.
        row.MouseEnter += (_, _) => SetHelp(rawEntitle.Common.Label, rawEntitle.Common.HelpText);

        // Add labels and configurables to row.
        row.Children.Add(titleLabel);
        // Help text changes on mouse enter only; leaving the row keeps the last row's help
        // visible.
        row.Children.Add(configurable);

        return row;
    }

    /// <summary>
    /// The value comes from the entitlement manager, and edits go back to it in memory; nothing is
    /// written to the device until Apply.
    /// </summary>
    private UIElement CreateNumeric(EntitlementDefition.Numeric entitle)
    {
        // IsEnabled follows the definition's read-only flag, while IsReadOnly and the hidden
        // buttons follow the user's permission.
        var numeric = new MahApps.Metro.Controls.NumericUpDown
        {
            Value = entitle.Initialize(_viewModel.EntitlementManager),
            IsEnabled = !entitle.Common.IsReadOnly,
            Minimum = entitle.Common.minValue,
            Maximum = entitle.Common.maxValue,
            IsReadOnly = !_viewModel.HasPermission,
            HideUpDownButtons = !_viewModel.HasPermission
        };

        // Every change, including one the user types, updates the manager at once.
        numeric.ValueChanged += async (_, _) =>
        {
            // Return out if it's nothing.
            if (!numeric.Value.HasValue) {numeric.Value = entitle.Initialize(_viewModel.EntitlementManager); return;}

            // The cast to int drops any fractional part of the numeric value.
            var result = (int)numeric.Value;

            // A cleared field never reaches this call; it is reset to the stored value above, and
            // that reset raises ValueChanged again with a value.
            _viewModel.EntitlementManager.UpdateEntitlement(entitle.Common.EntitlementType, result);
        };

        return numeric;
    }

    /// <summary>
    /// Each button is bound to one entitlement type through the closure.
    /// </summary>
    private UIElement CreateDeleteButton(EntitlementTypes type)
    {
        var deleteButton = new Button
        {
            Content = "Delete",
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(5),
            Padding = new Thickness(5),
            Background = Brushes.Red,
            Foreground = Brushes.White,
            FontSize = 16
        };

        // The click is not guarded against repeat presses, so each press starts a separate delete
        // and reload.
        deleteButton.Click += (_, _) => RemoveClicked(type);

        return deleteButton;
    }

    /// <summary>
    /// async void means exceptions from the delete or the reload are not observed by a caller; they
    /// surface on the UI dispatcher.
    /// </summary>
    private async void RemoveClicked(EntitlementTypes type)
    {
        // The delete runs before the reload, so the rebuilt rows reflect the deletion.
        await _viewModel.DeleteEntitlement(type);

        // Reload the screen.
        await OnScreenEnterAsync();
    }

    public void Dispose()
    { }
}
