/*
 * Immutable settings each entitlement definition carries: UI text, value bounds, required tools
 * mode and firmware revision, visibility and read-only flag.
 */
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Protocol;

namespace PlatinumTools.Models
{
    public record CommonEntitlement(string Label, string HelpText, int minValue, int maxValue, ToolsModes RequiredMode, Revlev RequiredFirmwareRevision, bool ShowInUI, EntitlementTypes EntitlementType, bool IsReadOnly = true);
}
