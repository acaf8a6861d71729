/*
 * Provides a screen of three buttons, each of which awaits one calibration operation on its view
 * model: motor calibration, a cal scan run through RunStackAsync, and RC motor calibration. The
 * screen needs read-and-write dongle access and is offered only in application mode. The handlers
 * are async void, so an exception from an awaited call surfaces on the UI dispatcher instead of
 * returning to a caller.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

using MahApps.Metro.Controls;

using PlatinumTools.ViewModels;

using ZenvoVo.Dongle;
using ZenvoVo.Platinum;

using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Label = System.Windows.Controls.Label;
using Panel = System.Windows.Controls.Panel;
using UserControl = System.Windows.Controls.UserControl;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace PlatinumTools.Views;

public partial class ToolsScreen : AbstractScreen
{
    private readonly ToolsScreenViewModel _viewModel;

    public ToolsScreen()
    {
        InitializeComponent();

        // The view model is assigned as the data context only after the XAML has loaded.
        _viewModel = new ToolsScreenViewModel();

        DataContext = _viewModel;
    }

    public override string Title => "Tools";

    public override bool ShowDefaultButton => false;

    public override bool ShowApplyButton => false;

    public override bool ShowReadButton => false;

    public override bool CanBeReadonly => false;

    public override bool ShowUseLastConfigButton => false;

    public override ToolsModes RequiredPermissionLevel => ToolsModes.READ_AND_WRITE;

    public override AppModes SupportedAppModes => AppModes.Application;

    public override Revlev MinimumFirmware => new Revlev();

    /// <summary>
    /// Motor calibration runs entirely in the view model; this handler only awaits it.
    /// </summary>
    private async void CalibrateMotorButton_OnClick(object sender, RoutedEventArgs e)
    {
        await _viewModel.CalibrateMotorAsync();
    }

    /// <summary>
    /// The cal scan button maps to RunStackAsync on the view model.
    /// </summary>
    private async void RunCalScanButton_OnClick(object sender, RoutedEventArgs e)
    {
        await _viewModel.RunStackAsync();
    }

    /// <summary>
    /// Awaits RC motor calibration, with the same shape as the other two handlers.
    /// </summary>
    private async void RunCalRcMotorButton_OnClick(object sender, RoutedEventArgs e)
    {
        await _viewModel.CalibrateRcMotorAsync();
    }
}
