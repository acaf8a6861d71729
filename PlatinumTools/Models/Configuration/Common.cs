/*
 * Immutable record of the metadata shared by settings: whether to show it in the UI and with which
 * group, its list label and help text, the firmware revision and dongle access it requires,
 * whether an update triggers a reload, and optional tags, which stay null when omitted.
 */
using System.Collections.Generic;
using PlatinumTools.Models.Configuration;
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;

namespace PlatinumTools.Models.Configuration;

public record Common(bool                          ShowInUi,
                     ConfigurationGroups           ShowWith,
                     string                        SettingsListLabel,
                     string                        HelpText,
                     Revlev                        RequiredFirmwareRevision = default,
                     ToolsModes                    RequiredDongleAccess     = default,
                     bool                          TriggerReloadOnUpdate    = false,
                     IEnumerable<string>           Tags                     = null);
