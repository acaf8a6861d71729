/*
 * A configuration screen lists the interface settings built from bill info read from the Platinum
 * device. Reload awaits that read, logs an error when it yields null, empties the list box and
 * fills it with the rows from GetInterfaceConfigurableRows. The SetHelp and ToggleBusyOverlay
 * overrides route the base class's help text and busy state to this screen's help label, help text
 * and overlay. The screen binds to itself and not to a separate view model.
 */
using NLog;
using PlatinumTools.Utilities;
using PlatinumTools.ViewModels;
using ZenvoVo.Dongle;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PlatinumTools.Views
{
    /// <summary>
    /// Interaction logic for InterfaceScreen.xaml
    /// </summary>
    public partial class InterfaceScreen : BaseConfigurationScreen
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        public override string Title => "Interface";
        public InterfaceScreen() : base()
        {
            InitializeComponent();
            DataContext = this;
            // The size check touches ConfigurableListBox, so it must follow InitializeComponent.
            SetScreenSize();
        }

        public override bool ShowUseLastConfigButton => false;

        protected sealed async override Task Reload()
        {
            // The read is awaited before the list is cleared, so the old rows stay visible until
            // new data arrives.
            List<BillInfo> billInfo = await BillInfo.ReadFromPlatinum();
            if (billInfo == null)
            {
                Log.Error("Failed to read bill info");
            }

            // The list is cleared first, so repeated reloads replace the rows and do not append
            // duplicates.
            ConfigurableListBox.Items.Clear();

            GetInterfaceConfigurableRows(billInfo).ToList().ForEach(x => ConfigurableListBox.Items.Add(x));
        }

        protected override void SetHelp(string label, string description)
        {
            HelpLabel.Content = label;
            HelpText.Text = description;
        }

        protected override void ToggleBusyOverlay(bool show)
        {
            // Collapsed, unlike Hidden, makes the overlay take no layout space while it is not
            // shown.
            BusyOverlay.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ConfigurableListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is UIElement uiElement)
            {
                uiElement.HandleMouseWheelScroll(e);
            }
        }

        private void SetScreenSize()
        {
            var width = SystemParameters.WorkArea.Width;
            var height = SystemParameters.WorkArea.Height;

            // Either dimension below its threshold shrinks the list. For example, a 1366×728 work
            // area gets a 400-high list. A 1920×1040 work area passes both checks and keeps the
            // height set in XAML.
            if (width < 1920 || height < 1005)
            {
                ConfigurableListBox.Height = 400;
            }

        }
        public void Dispose()
        {
        }
    }
}
