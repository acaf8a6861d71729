/*
 * Builds a screen for configuring and running a service-center test on the connected device, with
 * a list of the device's reported errors beside it. Reload fills one list box with a row for each
 * configurable that matches the current test blob's test type and motor type, and fills a second
 * list box with errors fetched from the view model. Each row pairs a label with an editor (combo
 * box, numeric spinner or check box) picked by the configurable's subtype. Editing a row replaces
 * the view model's CurrentTestBlob with that configurable's Update result and, when the
 * configurable asks for it, rebuilds both lists. Start and Stop drive the view model's test, and
 * leaving the screen stops it.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using MahApps.Metro.Controls;

using PlatinumTools.Models.ServiceCenter;
using PlatinumTools.ViewModels;

using ZenvoVo.Dongle;
using ZenvoVo.Platinum;

using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Control = System.Windows.Controls.Control;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Label = System.Windows.Controls.Label;
using Panel = System.Windows.Controls.Panel;
using UserControl = System.Windows.Controls.UserControl;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace PlatinumTools.Views;

public partial class ServiceCenter : AbstractScreen
{
    /// <summary>
    /// Holds the CurrentTestBlob that every editor reads its initial value from and writes its
    /// changes into, and serves as the data context for the XAML bindings.
    /// </summary>
    private readonly ServiceCenterViewModel _viewModel;

    public ServiceCenter()
    {
        _viewModel = new ServiceCenterViewModel();

        InitializeComponent();

        // The XAML bindings resolve against the view model once it is assigned here.
        DataContext = _viewModel;
    }
    
    public override string Title => "Service Center";

    public override bool ShowDefaultButton => false;

    public override bool ShowApplyButton => false;

    public override bool ShowReadButton => false;

    public override bool CanBeReadonly => false;

    public override bool ShowUseLastConfigButton => false;

    /// <summary>
    /// Read-only dongle access is enough to open this screen, and it is offered in both application
    /// and bootloader mode.
    /// </summary>
    public override ToolsModes RequiredPermissionLevel => ToolsModes.READ_ONLY;

    public override AppModes SupportedAppModes => AppModes.Application | AppModes.Bootloader;

    public override Revlev MinimumFirmware => new Revlev();

    /// <summary>
    /// Rebuilds both lists from scratch, so the rows always reflect the current blob's filters.
    /// Runs on screen entry and whenever an editor whose configurable sets TriggerReloadOnUpdate
    /// changes a value, because a change such as test type or motor type alters which rows pass the
    /// filter. The rebuild also replaces the editor that raised the change.
    /// </summary>
    private async Task Reload()
    {
        // Clearing first keeps repeated reloads from stacking duplicate rows.
        TestConfigurablesListBox.Items.Clear();
        
        GetServiceCenterConfigurables()
            .ToList()
            .ForEach(x => TestConfigurablesListBox.Items.Add(x));

        // The error list is refilled only after the configurable rows are built, since it awaits
        // the view model.
        ErrorListBox.Items.Clear();

        (await _viewModel.GetErrors())
            .ToList()
            .ForEach(x => ErrorListBox.Items.Add(x));
    }
    
    public override async Task<ScreenResult> OnScreenEnterAsync()
    {
        await Reload();
        return ScreenResult.Success;
    }

    /// <summary>
    /// Stopping here keeps a test from running on after the user leaves the screen.
    /// </summary>
    public override async Task<ScreenResult> OnScreenExitAsync()
    {
        await _viewModel.StopTestAsync();
        return ScreenResult.Success;
    }

    /// <summary>
    /// Swaps to the graph view and highlights its tab in blue. Start_OnClick also calls this after
    /// starting a sensor test. Hidden keeps the error panel's layout space.
    /// </summary>
    private void ShowGraph_Click(object sender, RoutedEventArgs e)
    {
        GraphPanel.Visibility = Visibility.Visible;
        ErrorListPanel.Visibility = Visibility.Hidden;
        
        ShowErrors.Foreground = Brushes.Black;
        ShowGraph.Foreground = Brushes.Blue;
    }

    /// <summary>
    /// Mirror of ShowGraph_Click: shows the error list, hides the graph and moves the blue
    /// highlight to the errors tab.
    /// </summary>
    private void ShowErrorList_Click(object sender, RoutedEventArgs e)
    {
        ErrorListPanel.Visibility = Visibility.Visible;
        GraphPanel.Visibility = Visibility.Hidden;
        
        ShowErrors.Foreground = Brushes.Blue;
        ShowGraph.Foreground = Brushes.Black;
    }

    /// <summary>
    /// Keeps a configurable when it is tied to the blob's test type or to NEITHER, and when its
    /// motorType equals the blob's or is null. For example, with a SENSOR blob, a row shown with
    /// SENSOR or NEITHER and no motor type appears, while a row shown only with another test type
    /// does not.
    /// </summary>
    private IEnumerable<ListBoxItem> GetServiceCenterConfigurables()
    {
        var group = _viewModel.CurrentTestBlob.TestType;

        return ServiceCenterConfigurable.GetConfigurables()
            .Where(x => x.Common.ShowWith == group || x.Common.ShowWith == TestType.NEITHER)
            .Where(x => x.Common.motorType == _viewModel.CurrentTestBlob.MotorType || !x.Common.motorType.HasValue)
            .ToList()
            .Select(CreateConfigurableRow)
            .Select(x => new ListBoxItem { Content = x })
            .ToList();
    }

    /// <summary>
    /// Lays out one row: the label takes the remaining width, and the editor sits in a fixed
    /// 275-unit column on the right.
    /// </summary>
    private Grid CreateConfigurableRow(ServiceCenterConfigurable configurableDefinition)
    {
        Grid grid = new()
        {
            Margin = new Thickness(0, 5, 5, 5),
            Background = Brushes.White
        };

        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(275) });

        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        var labelText = configurableDefinition.Common.RequiredDongleAccess switch
        {
            ToolsModes.READ_ONLY => configurableDefinition.Common.SettingsListLabel ?? "",
            ToolsModes.READ_AND_WRITE => configurableDefinition.Common.SettingsListLabel ?? "",
            ToolsModes.FULL => configurableDefinition.Common.SettingsListLabel ?? "",
            _ => configurableDefinition.Common.SettingsListLabel
        };
        
        Label label = new()
        {
            Content = labelText,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 16
        };

        Grid.SetColumn(label, 0);

        // The editor is chosen by the configurable's runtime subtype. An unrecognised subtype
        // throws, which aborts the whole Reload.
        UIElement element = configurableDefinition switch
        {
            ServiceCenterConfigurable.Select select => CreateSelectElement(select),
            ServiceCenterConfigurable.Numeric numeric => CreateNumericElement(numeric),
            ServiceCenterConfigurable.Boolean boolean => CreateBooleanElement(boolean),
            _ => throw new ArgumentOutOfRangeException("Unknown configurable type.")
        };

        Grid.SetColumn(element, 1);

        grid.Children.Add(label);
        grid.Children.Add(element);

        return grid;
    }

    private UIElement CreateSelectElement(ServiceCenterConfigurable.Select select)
    {
        // A choice is listed only if it is marked Show and the cached dongle access flags contain
        // every bit of its RequiredDongleAccess. Only labels are listed, so SelectedValue is the
        // label string.
        ComboBox comboBox = new ComboBox
        {
            ItemsSource = select.Choices
                .Where(x => x.Show)
                .Where(x => Authorizer.GetCachedOrDefault().HasFlag(x.RequiredDongleAccess))
                .Select(x => x.Label)
        };

        // The initial selection is set before SelectionChanged is subscribed, so filling the
        // editor does not write back into the blob.
        comboBox.SelectedValue = select.Initialize(_viewModel.CurrentTestBlob);

        comboBox.SelectionChanged += async (_, __) =>
        {
            // If the selection is cleared, the cast yields null, and that null is passed on to
            // Update.
            var value = (string)comboBox.SelectedValue;
            // The blob is replaced with whatever Update returns, so later editors and Reload see
            // the new value.
            _viewModel.CurrentTestBlob = select.Update(_viewModel.CurrentTestBlob, value);

            if (select.Common.TriggerReloadOnUpdate)
            {
                await Reload();
            }
        };
        
        return comboBox;
    }
    
    private UIElement CreateNumericElement(ServiceCenterConfigurable.Numeric numeric)
    {
        // Bounds come from the configurable and the start value from the current blob. All of
        // these are set before ValueChanged is subscribed.
        NumericUpDown numericUpDown = new NumericUpDown
        {
            Minimum = numeric.Minimum,
            Maximum = numeric.Maximum,
            Value = numeric.Initialize(_viewModel.CurrentTestBlob)
        };
            
        numericUpDown.ValueChanged += async (_, __) =>
        {
            // An emptied field has no value, so the value from the current blob is put back
            // instead of writing an empty setting.
            if (!numericUpDown.Value.HasValue)
            {
                numericUpDown.Value = numeric.Initialize(_viewModel.CurrentTestBlob);
                return;
            }
            
            // Value is a double, so the cast truncates toward zero; for example, 3.7 becomes 3.
            var value = (int)numericUpDown.Value.Value;
            _viewModel.CurrentTestBlob = numeric.Update(_viewModel.CurrentTestBlob, value);

            if (numeric.Common.TriggerReloadOnUpdate)
            {
                await Reload();
            }
        };
        
        return numericUpDown;
    }

    private UIElement CreateBooleanElement(ServiceCenterConfigurable.Boolean boolean)
    {
        // Read once so the check state and its matching label start out consistent.
        var initializeFlag = boolean.Initialize(_viewModel.CurrentTestBlob);

        CheckBox checkBox = new CheckBox
        {
            IsChecked = initializeFlag,
            Content = initializeFlag ? boolean.TrueLabel : boolean.FalseLabel,
        };
        
        // Checked and Unchecked each write a fixed flag and swap the label. Both are attached
        // after IsChecked is initialised, so building the row does not trigger an update.
        checkBox.Checked += async (_, __) =>
        {
            checkBox.Content = boolean.TrueLabel;
            _viewModel.CurrentTestBlob = boolean.Update(_viewModel.CurrentTestBlob, true);

            if (boolean.Common.TriggerReloadOnUpdate)
            {
                await Reload();
            }
        };

        checkBox.Unchecked += async (_, __) =>
        {
            checkBox.Content = boolean.FalseLabel;
            _viewModel.CurrentTestBlob = boolean.Update(_viewModel.CurrentTestBlob, false);
            
            if (boolean.Common.TriggerReloadOnUpdate)
            {
                await Reload();
            }
        };

        return checkBox;
    }

    /// <summary>
    /// IsRunning is set before the start call is awaited. Once the test has started, a sensor test
    /// switches the view to the graph.
    /// </summary>
    private async void Start_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel.IsRunning = true;

        await _viewModel.StartTestAsync();

        if (_viewModel.CurrentTestBlob.TestType == TestType.SENSOR)
        {
            ShowGraph_Click(sender, e);
        }
    }

    /// <summary>
    /// IsRunning is cleared before the stop call is awaited.
    /// </summary>
    private async void Stop_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel.IsRunning = false;
        
        await _viewModel.StopTestAsync();
    }
}
