/*
 * Immutable record for one selectable option: its label, help text, visibility, and the firmware
 * revision and dongle access it requires.
 */
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;

namespace PlatinumTools.Models.Configuration;

public record Choice(string    Label,
                     string    HelpText,
                     bool      Show = true,
                     Revlev    RequiredFirmwareRevision = default,
                     ToolsModes RequiredDongleAccess     = default) {
    /// <summary>
    /// Gives Label alone when no revision is set; otherwise appends the revision in parentheses
    /// with a trailing plus.
    /// </summary>
    public string GetVersionedLabel => !(RequiredFirmwareRevision == null) ? $"{Label} (v{RequiredFirmwareRevision}+)" : Label;
}
