using ZenvoVo.Dongle;

namespace PlatinumTools.Models.ServiceCenter
{
    /// <summary>
    /// Settings for one service-center entry; dongle access defaults to ServiceCenter,
    /// reload-on-update to off, and motorType to null.
    /// </summary>
    public record Common(
        bool ShowInUi,                       // add to ui or not
        TestType ShowWith,
        string SettingsListLabel,            // Text to show in SC list
        string HelpText,                     // Hover text to explain test
        ToolsModes RequiredDongleAccess = ToolsModes.ServiceCenter,
        bool TriggerReloadOnUpdate = false,
        MotorType? motorType = null
    );
}
