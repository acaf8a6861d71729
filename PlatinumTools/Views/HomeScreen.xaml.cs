/*
 * The home screen is available in every app mode, including when no device is connected. It
 * refreshes device information through its view model when the screen is entered and on every
 * periodic poll tick while it is shown. The poll handler is attached on enter and detached on
 * exit, so polling stops querying once the screen is left.
 */
using System;
using System.Threading.Tasks;
using PlatinumTools.ViewModels;
using ZenvoVo.Dongle;
using NLog;
using ZenvoVo.Platinum;

namespace PlatinumTools.Views
{
    public partial class HomeScreen : AbstractScreen
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private readonly HomeScreenViewModel _viewModel;

        public HomeScreen()
        {
            InitializeComponent();
            _viewModel = new HomeScreenViewModel();
            DataContext = _viewModel;
        }

        public override string Title { get => Properties.Resources.HOME; }
        public override bool ShowDefaultButton { get => false; }
        public override bool ShowApplyButton { get => false; }
        public override bool ShowReadButton { get => false; }
        public override bool CanBeReadonly { get => false; }
        public override bool ShowUseLastConfigButton => false;
        public override ToolsModes RequiredPermissionLevel => ToolsModes.ReadOnlyMode;
        /// <summary>
        /// Disconnected is included, so this screen stays reachable without any device.
        /// </summary>
        public override AppModes SupportedAppModes { get => AppModes.Disconnected | AppModes.Application | AppModes.Bootloader; }
        public override Revlev MinimumFirmware => new Revlev();
        public override async Task<ScreenResult> OnScreenEnterAsync()
        {
            Log.Trace("{Type} OnScreenEnter", GetType().Name);

            // Each entry adds one subscription, and OnScreenExitAsync removes it. Without that
            // removal, every visit would stack another handler, and each tick would query the
            // device several times.
            OnPeriodicPoll += HandlePeriodicPoll;

            await ReadFromDevice();

            return ScreenResult.Success;
        }

        public override Task<ScreenResult> OnScreenExitAsync()
        {
            Log.Trace("{Type} OnScreenExit", GetType().Name);

            OnPeriodicPoll -= HandlePeriodicPoll;

            return Task.FromResult(ScreenResult.Success);
        }

        public async override Task<ScreenResult> ReadFromDevice()
        {
            // The view model's ReturnCode is translated into a ScreenResult by the base-class
            // helper.
            return ReturnCodeToScreenResult(await _viewModel.QueryDevice());
        }

        private void HandlePeriodicPoll(object? sender, EventArgs e)
        {
            // The query runs on the thread pool, so the poll event does not wait for it. The task
            // and any exception it throws are discarded.
            _ = Task.Run(_viewModel.QueryDevice);
        }
    }
}
