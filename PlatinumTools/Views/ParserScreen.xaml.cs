/*
 * A manufacturer-level screen, available only in application mode, parses acceptor telemetry. The
 * telemetry comes either from a file chosen on the drop/browse loader or from a report read live
 * from the selected device's Platinum acceptor. Results are shown in data grids. Two
 * column-generation handlers replace property-name headers with localized text and set star widths
 * for known columns. The erase and read buttons call the acceptor directly and report the outcome
 * in a MessageBox. Only a successfully read report is handed to the view model for parsing.
 */
using NLog;
using PlatinumTools.ViewModels;
using ZenvoVo.Core;
using ZenvoVo.Dongle;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PlatinumTools.Views
{
    /// <summary>
    /// Interaction logic for ParserScreen.xaml
    /// </summary>
    public partial class ParserScreen : AbstractScreen
    {
        private readonly ParserScreenViewModel _viewModel;
        public ParserScreen()
        {
            InitializeComponent();
            _viewModel = new ParserScreenViewModel(DragDropLoader);
            DataContext = _viewModel;
        }

        public override string Title => Properties.Resources.PARSER;
        public override bool ShowDefaultButton => false;
        public override bool ShowApplyButton => false;
        public override bool ShowReadButton => false;
        public override bool CanBeReadonly => false;
        public override bool ShowUseLastConfigButton => false;
        /// <summary>
        /// Only ManufacturerMode meets this requirement level, unlike the read-only level used by
        /// the home and firmware screens.
        /// </summary>
        public override ToolsModes RequiredPermissionLevel => ToolsModes.ManufacturerMode;
        public override AppModes SupportedAppModes { get => AppModes.Application; }
        public override ZenvoVo.Platinum.Revlev MinimumFirmware => new ZenvoVo.Platinum.Revlev();
        private void DropOrBrowserLoaderControl_OnFileActionClicked(object sender, Controls.FileActionEventArgs e)
        {
            _viewModel.ParseTelemetryFile(e.FilePath);
        }

        private void DropOrBrowseLoaderControl_OnOnFileBrowseCompleted(object sender, Controls.FileActionEventArgs e)
        {
            
        }

        private void DataGrid_OnGeneratingAcceptanceColumn(object sender,  DataGridAutoGeneratingColumnEventArgs e)
        {
            switch (e.Column.Header.ToString())
            {
                case "Label":
                    e.Column.Header = Properties.Resources.LABEL;
                    e.Column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                    break;
                case "AcceptanceRate":
                    e.Column.Header = Properties.Resources.RATE;
                    e.Column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                    break;
                case "AcceptanceRateNoCounterfeitRejection":
                    e.Column.Header = Properties.Resources.RATE_NO_CFT;
                    e.Column.Width = new DataGridLength(4, DataGridLengthUnitType.Star);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only these two lifetime columns are renamed, and they split the star width equally.
        /// Other columns stay as generated.
        /// </summary>
        private void DataGrid_OnGeneratingLifetimeColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            switch (e.Column.Header.ToString())
            {
                case "TotalValidCount":
                    e.Column.Header = Properties.Resources.PARSER_LIFETIME_TOTAL_VALID;
                    e.Column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                    break;
                case "TotalRejectCount":
                    e.Column.Header = Properties.Resources.PARSER_LIFETIME_TOTAL_REJECTED;
                    e.Column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                    break;
            }
        }

        private async void EraseTelemetryButton_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional chain leaves acceptor null when there is no manager instance,
            // no selected device or no acceptor.
            var acceptor = ConnectionManager.Instance?.SelectedDevice?.GetPlatinumAcceptor();
            // The result starts as failure, so a missing acceptor falls through to the error
            // message without calling the device.
            var ret = ReturnCode.GENERAL_FAILURE;
            if (acceptor != null)
            {
                ret = await acceptor.EraseTelemetryAsync();
            }

            if (ret != ReturnCode.SUCCESS)
            {
                MessageBox.Show("Failed to erase telemetry", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // This line is reached only when the erase returned SUCCESS.
            MessageBox.Show("Telemetry erased", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            
        }

        private async void ReadTelemetryButton_Click(object sender, RoutedEventArgs e)
        {
            var acceptor = ConnectionManager.Instance?.SelectedDevice?.GetPlatinumAcceptor();
            // The report stays null when there is no acceptor, and it is also null if the read
            // returns null. Both cases lead to the same error message.
            ZenvoVo.Platinum.Protocol.TelemetryReport telemetry = null;
            if (acceptor != null)
            {
                telemetry = await acceptor.ReadTelemetryAsync();
            }
            
            if (telemetry is null)
            {
                MessageBox.Show("Failed to read telemetry", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Parsing happens only after the null check, so the view model never receives a null
            // report.
            _viewModel.ParseTelemetry(telemetry);

            MessageBox.Show("Telemetry read", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
