using System.Windows;
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Protocol;

namespace PlatinumTools.Views;

public partial class DeveloperToolsScreen : AbstractScreen
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DeveloperToolsScreen"/> class.
    /// </summary>
    public DeveloperToolsScreen()
    {
        // No view model or DataContext is set, so this screen's XAML binds to nothing here; its
        // only action is the bootloader button.
        InitializeComponent();
    }

    /// <summary>
    /// Gets the title of the screen.
    /// </summary>
    public override string Title => "Developer"; 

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
    /// Gets a value indicating whether the use last config button should be shown.
    /// </summary>
    public override bool ShowUseLastConfigButton => false;

    /// <summary>
    /// Gets the required permission level to use this screen.
    /// </summary>
    public override ToolsModes RequiredPermissionLevel => ToolsModes.Dev;

    /// <summary>
    /// Gets the supported application modes for this screen.
    /// </summary>
    public override AppModes SupportedAppModes => AppModes.Application | AppModes.Bootloader; 

    /// <summary>
    /// An empty Revlev acts as no firmware requirement, which matters because the screen is also
    /// offered in bootloader mode.
    /// </summary>
    public override Revlev MinimumFirmware => new();

    private async void EnterBootloader_Clicked(object sender, RoutedEventArgs e)
    {
        // With no selected device nothing is sent, and nothing is shown to the user.
        IPlatinumAcceptor? device = ConnectionManager.Instance.SelectedDevice?.GetDevice();
        if (device == null) return;
        // The RAM-flag write completes before Reboot is issued; the target Arbiter | Bootloader
        // (32 | 33) is the bootloader target, as the flash update sends, with a value of 0.
        await device.SetRamFlagsAsync(RamFlagTarget.Arbiter | RamFlagTarget.Bootloader, 0);
        await device.Reboot();
    }
}
