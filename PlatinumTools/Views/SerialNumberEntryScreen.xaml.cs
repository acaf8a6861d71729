/*
 * A dealer-level screen, available in application mode, writes a serial number to the connected
 * Platinum acceptor. On entry, the device's current serial is read and placed in the dialog's
 * input box on the UI thread. The dialog checks input with PTISerialNumberValidator. Its action
 * callback writes the new serial and then reboots the device, with the dialog marked busy around
 * the work. Failures are logged and not shown to the user. The input field is reselected
 * afterwards in every case.
 */
using NLog;
using PlatinumTools.Validators;
using PlatinumTools.Views;
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using PlatinumTools.Properties;

namespace PlatinumTools.Views
{
    /// <summary>
    /// Interaction logic for SerialNumberEntryScreen.xaml
    /// </summary>
    public partial class SerialNumberEntryScreen : AbstractScreen
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        public SerialNumberEntryScreen()
        {
            InitializeComponent();
            // The validator and the action handler are attached once, in the constructor, and stay
            // for the screen's lifetime.
            SerialNumberDialog.Rule = new PTISerialNumberValidator();
            SerialNumberDialog.HandleActionClick += HandleActionClick;
        }

        public override string Title => Properties.Resources.SERIALIZE;
        public override bool ShowDefaultButton => false;
        public override bool ShowApplyButton => false;
        public override bool ShowReadButton => false;
        public override bool CanBeReadonly => false;
        public override bool ShowUseLastConfigButton => false;
        public override ToolsModes RequiredPermissionLevel => ToolsModes.DealerMode;
        public override AppModes SupportedAppModes => AppModes.Application;
        public override ZenvoVo.Platinum.Revlev MinimumFirmware => new ZenvoVo.Platinum.Revlev();

        public override async Task<ScreenResult> OnScreenEnterAsync()
        {
            // When there is no device, or it is not a PlatinumAcceptor, the input box keeps
            // whatever text it had.
            if (ConnectionManager.Instance.SelectedDevice?.GetDevice() is PlatinumAcceptor platinum)
            {
                var currentSn =await platinum.GetSerialNumberAsync();
                // The assignment goes through DoOnUIThread, so the dialog control is updated on
                // the UI thread whatever thread the await resumed on.
                DoOnUIThread(() => { SerialNumberDialog.InputBoxString = currentSn; });
            }

            return ScreenResult.Success;
        }

        private async Task HandleActionClick(string serialNumber)
        {
            try
            {
                // Busy is set inside the try, so the finally clears it even when the write or the
                // reboot throws.
                SerialNumberDialog.IsBusy = true;
                var device = ConnectionManager.Instance.SelectedDevice?.GetDevice();
                if (device is PlatinumAcceptor platinum)
                {
                    // The reboot starts only after the write completes. If the write throws, the
                    // reboot is skipped.
                    await platinum.SetSerialNumberAsync(serialNumber);
                    await platinum.Reboot();
                }
            }
            catch (Exception e)
            {
                Log.Error(e,"failed to set serial number");
            }
            finally
            {
                SerialNumberDialog.IsBusy = false;
            }
            
            // This runs after the finally block, so the input field is reselected after success
            // and after a logged failure alike.
            SerialNumberDialog.SelectInputField();
        }
    }
}
