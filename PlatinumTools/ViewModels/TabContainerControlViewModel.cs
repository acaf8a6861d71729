/*
 * Holds the tab screens of the main view and tracks the selected screen, access mode, application
 * mode and device firmware revision. The constructor asks Authorizer for the access level through
 * DoOnUiThread, builds thirteen screens in tab order and selects the first. The SelectedScreen
 * setter moves the IsVisibleToUser flag from the old screen to the new one. DetermineAppMode reads
 * the selected device to set AppMode and DeviceRevlev; nothing in this class calls it.
 */
using System.Collections.ObjectModel;

using PlatinumTools.Models;
using PlatinumTools.Views;

using ZenvoVo.Dongle;
using ZenvoVo.Platinum;

namespace PlatinumTools.ViewModels;

public class TabContainerControlViewModel : ObservableModel
{
    private ObservableCollection<AbstractScreen> _screens;
    /// <summary>
    /// Null until the constructor selects the first screen. The setter's null checks let that first
    /// assignment only mark the new screen visible.
    /// </summary>
    private AbstractScreen _selectedScreen = null!;
    private ToolsModes _accessMode;
    private AppModes _appMode = AppModes.Disconnected;
    private Revlev _deviceRevlev = new Revlev();

    public TabContainerControlViewModel()
    {
        DoOnUiThread(async () => await Authorizer.GetAccessLevel(false));

        _screens = new ObservableCollection<AbstractScreen>
        {
            new HomeScreen(),
            new ConfigurationScreen(),
            new InterfaceScreen(),
            new BillEnableScreen(),
            new FlashUpdateScreen(),
            new CalibrationScreen(),
            new SerialNumberEntryScreen(),
            new DeveloperToolsScreen(),
            new ToolsScreen(),
            new TelemetryScreen(),
            new ParserScreen(),
            new EntitlementScreen(),
            new ServiceCenter()
        };
        SelectedScreen = _screens.First();
    }

    public ObservableCollection<AbstractScreen> Screens
    {
        get => _screens;
        set => SetProperty(ref _screens, value);
    }

    public AbstractScreen SelectedScreen
    {
        get => _selectedScreen;
        set
        {
            // The old screen is hidden before the change. Reselecting the same screen therefore
            // sets its flag to false and then back to true.
            if (_selectedScreen is not null)
            {
                _selectedScreen.IsVisibleToUser = false;
            }

            SetProperty(ref _selectedScreen, value);

            // Assigning null hides the current screen and leaves no screen visible.
            if (_selectedScreen is not null)
            {
                _selectedScreen.IsVisibleToUser = true;
            }
        }
    }

    public ToolsModes AccessMode
    {
        get => _accessMode;
        set => SetProperty(ref _accessMode, value);
    }

    public AppModes AppMode
    {
        get => _appMode;
        set => SetProperty(ref _appMode, value);
    }

    public Revlev DeviceRevlev
    {
        get => _deviceRevlev;
        set => SetProperty(ref _deviceRevlev, value);
    }

    public void DetermineAppMode()
    {
        IPlatinumAcceptor? device = ConnectionManager.Instance.SelectedDevice?.GetDevice();
        // A device type matching no arm keeps the current AppMode. Only a PlatinumAcceptor, a
        // PlatinumBootloader or no device changes it.
        AppModes mode = device switch
        {
            PlatinumAcceptor => AppModes.Application,
            PlatinumBootloader => AppModes.Bootloader,
            null => AppModes.Disconnected,
            _ => AppMode
        };

        AppMode = mode;
        // With no device selected, the revision resets to a new default Revlev instead of keeping
        // the previous device's.
        DeviceRevlev = device?.FirmwareRevision ?? new Revlev();
    }
}
