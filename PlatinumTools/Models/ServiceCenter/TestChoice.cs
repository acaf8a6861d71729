/*
 * Holds a selectable test option whose label can note the minimum firmware revision it needs.
 */
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;

namespace PlatinumTools.Models.ServiceCenter
{
    public record TestChoice(
        string Label, 
        bool Show = true,
        Revlev RequiredFirmwareRevision = null,
        ToolsModes RequiredDongleAccess = ToolsModes.ServiceCenter
        )
    {
        /// <summary>
        /// Returns Label alone when no revision is set; otherwise appends the revision as " (v…+)".
        /// </summary>
        public string GetVersionedLabel =>
            RequiredFirmwareRevision == null ? Label : $"{Label} (v{RequiredFirmwareRevision}+)";
    };
}
