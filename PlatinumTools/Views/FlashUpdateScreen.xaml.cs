/*
 * A firmware screen, shown in both application and bootloader mode, flashes a file the user drops
 * or browses onto the loader control. Entering the screen turns on device notifications and then
 * awaits the view model's firmware-information read. Leaving turns notifications off again.
 * Clicking the file action passes the chosen path to the view model's flash update. Any exception
 * from that update becomes a modal error event published through PubSubManager. Finishing a browse
 * resets the view model's flash state before a new flash is started.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using PlatinumTools.Core.Events;
using PlatinumTools.ViewModels;
using ZenvoVo.Dongle;
using PlatinumTools.Models;

namespace PlatinumTools.Views
{
    public partial class FlashUpdateScreen : AbstractScreen
    {
        private readonly FlashUpdateScreenViewModel _viewModel;

        public FlashUpdateScreen()
        {
            InitializeComponent();
            // The view model receives the DragDropLoader control created by InitializeComponent,
            // so this line must come after that call.
            _viewModel = new FlashUpdateScreenViewModel(DragDropLoader);
            DataContext = _viewModel;
        }

        public override string Title => Properties.Resources.FIRMWARE;
        public override bool ShowDefaultButton => false;
        public override bool ShowApplyButton => false;
        public override bool ShowReadButton => false;
        public override bool CanBeReadonly => false;
        public override bool ShowUseLastConfigButton => false;
        public override ToolsModes RequiredPermissionLevel => ToolsModes.ReadOnlyMode;

        /// <summary>
        /// The two flags are combined, so the screen is offered whether the device runs its
        /// application or its bootloader.
        /// </summary>
        public override AppModes SupportedAppModes { get => AppModes.Application | AppModes.Bootloader; }
        public override ZenvoVo.Platinum.Revlev MinimumFirmware => new ZenvoVo.Platinum.Revlev();
        public override async Task<ScreenResult> OnScreenEnterAsync()
        {
            // This is paired with DisableDeviceNotifications in OnScreenExitAsync, so
            // notifications are on only while the screen is shown.
            _viewModel.EnableDeviceNotifications();

            await _viewModel.ReadFirmwareInformation();

            return ScreenResult.Success;
        }

        public override Task<ScreenResult> OnScreenExitAsync()
        {
            _viewModel.DisableDeviceNotifications();

            return Task.FromResult(ScreenResult.Success);
        }

        /// <summary>
        /// The method is async void because it runs from a UI event handler, so it returns no Task.
        /// Any exception must be caught here, since no caller could observe it.
        /// </summary>
        private async void ExecuteFlashUpdate(string filePath)
        {
            try
            {
                await _viewModel.FlashUpdateAsync(filePath);
            }
            catch (Exception e)
            {
                // The localized failure prefix is followed by the exception's own message.
                // Affirmative style gives the dialog a single confirming button.
                PubSubManager.Instance.Notify(new ShowModalMessageEvent(
                    Properties.Resources.ERROR, 
                    $"{Properties.Resources.FAILED_TO_COMPLETE_FLASH_UPDATE}: {e.Message}",
                    MessageDialogStyle.Affirmative));
            }
            
        }

        private void DropOrBrowserLoaderControl_OnFileActionClicked(object sender, Controls.FileActionEventArgs e)
        {
            ExecuteFlashUpdate(e.FilePath);
        }
        
        private void DropOrBrowseLoaderControl_OnOnFileBrowseCompleted(object sender,  Controls.FileActionEventArgs e)
        {
            _viewModel.ResetFlashUpdateState();
        }
    }
}
