/*
 * Builds the list of acceptor settings for the settings editor. Each entry pairs display metadata
 * with a reader that turns a ConfigurationBlob field into an editor value and an updater that
 * writes an editor value back into the blob. GetConfigurables works from the optional bill list.
 * It derives bill names, denomination slots and currencies, which label the RS-232 mask bits,
 * narrow the interface choices and generate per-bill pulse and MDB credit items. It then keeps
 * only the entries whose Common.ShowInUi is set and whose RequiredDongleAccess the cached dongle
 * access allows. The five nested records differ only in the kind of value they edit: a label
 * picked from choices, a bounded integer, a two-label flag, a length-limited string or a list of
 * bits. Every updater returns the same blob it was handed, whether or not it changed anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlatinumTools.Core;
using PlatinumTools.ViewModels;
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Configuration;
#pragma warning disable CS1591

namespace PlatinumTools.Models.Configuration
{
    /// <summary>
    /// Base of the five setting kinds. It carries only the shared Common metadata, which the final
    /// filter in GetConfigurables reads. The static factory below builds concrete Select, Numeric,
    /// Boolean, Text and Bitmask instances.
    /// </summary>
    public record ConfigurableDefinition(Common Common)
    {
        /// <summary>
        /// Builds the full list on each call. With billInfo null or empty, denomGroups, billNames
        /// and currencies are all empty. Zero currencies means rs232BillNames is padded to seven
        /// "Empty" labels, all four interface choices stay, and no per-bill pulse or MDB credit
        /// items are generated. Only the fixed items are left for filtering.
        /// </summary>
        public static IEnumerable<ConfigurableDefinition> GetConfigurables(IList<BillInfo>? billInfo = null)
        {
            // One denomination per bill, in input order, with duplicates kept. The per-bill
            // readers and writers later call Distinct on this list and index it by bill position,
            // so its order decides which slot each bill maps to.
            var denomGroups = billInfo?.Select(x => x.BillId.Denom).ToList() ?? [];

            // Sorted distinct denominations. Only the positions and the count of this list are
            // used below, to decide how many bill names to keep.
            var distinctGroups = denomGroups.Distinct().OrderBy(x => x).ToList();

            // Each value in a distinct list is found at its own position, so this yields 0, 1, …,
            // n-1. For distinct denominations [1, 2, 5] it gives [0, 1, 2].
            var billIndexes = distinctGroups.Select(x => distinctGroups.IndexOf(x)).ToList();

            // Bill names are the text before the first '.' in each Mri, de-duplicated in
            // first-appearance order. "AB.1" and "AB.2" both become "AB" and count once.
            var billNames = billInfo?.Select(x => x.Mri).Select(x => x.Split('.')[0]).Distinct().ToList() ?? [];

            // Keeps the first n names, where n is the number of distinct denominations. With three
            // distinct names and two denominations the third name is dropped. With fewer distinct
            // names than denominations, the indexer throws ArgumentOutOfRangeException.
            billNames = billIndexes.Select(x => billNames[x]).ToList();

            // A separate copy, so the "Empty" padding added below never reaches billNames.
            // billNames drives the per-bill pulse and MDB credit items, which would otherwise gain
            // entries for "Empty".
            var rs232BillNames = billNames.ToList();

            // Distinct currency strings taken from the bill names. The count decides whether
            // RS-232 labels are padded, which interface choices are offered, and the first
            // argument of each pulse-channel item.
            var currencies = new List<string>();

            rs232BillNames?.ForEach(delegate(string billName)
            {
                // Keeps every letter of the name, wherever it appears, and drops digits and other
                // characters. "AB10" and "AB20" both give "AB", one currency. "AB10" and "CD5"
                // give two.
                var text = new string(billName.Where(char.IsLetter).ToArray());
                // Keeps only the first occurrence, so currencies stays distinct and in first-seen
                // order.
                if (!currencies.Contains(text))
                {
                    currencies.Add(text);
                }
            });

            // With zero or one currency the list is padded with "Empty" up to the seven RS-232
            // mask bits. With seven names or more nothing is added.
            if (currencies.Count <= 1)
            {
                // The repeat count is seven minus the current length, floored at zero. Three names
                // get four "Empty" labels, for seven in all. With two or more currencies this step
                // is skipped, so the list keeps its own length, which may be under seven.
                rs232BillNames.AddRange(Enumerable.Repeat("Empty", Math.Max(0, 7 - rs232BillNames.Count)));
            }

            // Labels used when the blob's Rs232.Skip2 is on: the first name, then "Empty" in the
            // second bit, then names two to six. [A, B, C, D, E, F, G] becomes [A, Empty, B, C, D,
            // E, F], and G is dropped. Index 0 always exists here: one currency or none pads the
            // list to seven, and two or more currencies need at least two names.
            var rs232BillNamesSkip2Slot =
                (new List<string> { rs232BillNames[0], "Empty" }).Concat(rs232BillNames.Skip(1).Take(5)).ToList();

            // The labels here must match the strings used by the Interface reader and writer
            // below. A label the writer does not recognise stores PlatinumInterfaces.None.
            var choices = new List<Choice>
            {
                new("Pulse", "Host system sends credits in the form of pulses"),
                new("RS232", "Host system uses the RS-232 protocol"),
                new("MDB", "Host system uses the MDB protocol"),
                new("MARS 600", "Host system uses MARS 600 POG protocol")
            };

            // With bills from more than one currency, such as "AB" and "CD", only the "Pulse"
            // choice is offered. The reader still reports whatever interface the blob already
            // holds, even one no longer offered.
            if (currencies.Count > 1)
            {
                choices = choices.Where(x => x.Label == "Pulse").ToList();
            }

            // The fixed items keep this order through the final filter, and the generated per-bill
            // pulse and MDB credit items are appended after them.
            var configurables = new List<ConfigurableDefinition>
            {
                new Select(
                    new Common(true, ConfigurationGroups.None, "Interface",
                        "Select the protocol used by your host system.", null, default, true
                    ),
                    choices,
                    "Pulse",
                    blob => blob.Common.Interface switch
                    {
                        PlatinumInterfaces.Pulse => "Pulse",
                        PlatinumInterfaces.RS232 => "RS232",
                        PlatinumInterfaces.MDB => "MDB",
                        PlatinumInterfaces.POG => "MARS 600",
                        _ => "Unknown"
                    },
                    (blob, value) =>
                    {
                        // Labels must match the choice labels exactly. Any other string stores
                        // None, which reads back as "Unknown".
                        blob.Common.Interface = value switch
                        {
                            "Pulse" => PlatinumInterfaces.Pulse,
                            "RS232" => PlatinumInterfaces.RS232,
                            "MDB" => PlatinumInterfaces.MDB,
                            "MARS 600" => PlatinumInterfaces.POG,
                            _ => PlatinumInterfaces.None
                        };
                        // The lambda writes into the blob it receives and returns that same
                        // instance, as every updater in this list does.
                        return blob;
                    }
                ),
                new Select(
                    new Common(true, ConfigurationGroups.All, "Bezel", "Select bezel style to use while acceptor is in normal operation mode"),
                    new List<Choice>
                    {
                        new("Solid On", "In normal operation mode, the front bezel LED will be solid on"),
                        new("Flashing", "In normal operation mode, the front bezel LED will flash off and on"),
                    },
                    "Solid On",
                    blob => blob.Common.BezelMode switch
                    {
                        PlatinumBezelModes.Solid => "Solid On",
                        PlatinumBezelModes.Flash => "Flashing",
                        _ => "Unknown"
                    },
                    (blob, value) =>
                    {
                        // Any label other than the two choices stores PlatinumBezelModes.None. The
                        // reader then shows "Unknown", which is not one of the choices.
                        blob.Common.BezelMode = value switch
                        {
                            "Solid On" => PlatinumBezelModes.Solid,
                            "Flashing" => PlatinumBezelModes.Flash,
                            _ => PlatinumBezelModes.None
                        };
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.All, "Double Stack", "How many times to stack an accepted bill"),
                    "On", "Stack each accepted bill exactly twice", "Off", "Stack each accepted bill exactly once",
                    false,
                    blob => blob.Stacking.DoubleStack,
                    (blob, value) =>
                    {
                        // Boolean items copy the flag straight into the blob field. The reader
                        // returns that field unchanged, so On and Off round-trip exactly.
                        blob.Stacking.DoubleStack = value;

                        return blob;
                    }
                ),
                new Boolean(
                    new Common(false, ConfigurationGroups.All, "Credit Before Stack", "When to issue credits to the host"),
                    "On", "Issue credit to host before stacking. This is a security risk but some hosts require this to be enabled because they cannot reliably handle credit removal events.",
                    "Off", "Credit will only be issued after a bill is securely stacked.",
                    false,
                    blob => blob.Stacking.CreditBeforeStack,
                    (blob, value) =>
                    {
                        blob.Stacking.CreditBeforeStack = value;

                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.All, "Down-stacker Mode", "Installation orientation"),
                    "On", "Acceptor will be installed in the down-stacker configuration",
                    "Off", "Acceptor will be installed in the up-stacker configuration",
                    false,
                    blob => blob.Stacking.IsDownStacker,
                    (blob, value) =>
                    {
                        blob.Stacking.IsDownStacker = value;
                        return blob;
                    }
                ),
                new Select(
                    new Common(true, ConfigurationGroups.All, "Cashbox Capacity", "Cashbox size this unit is currently using"),
                    new List<Choice>
                    {
                        new("150", "150 Note Cashbox"),
                        new("500", "500 Note Cashbox"),
                        new("Default", "Unknown Cashbox")
                    },
                    "150",
                    blob => (CashboxCapacities)blob.Stacking.CashboxCapacity switch
                    {
                        CashboxCapacities.C150 => "150",
                        CashboxCapacities.C500 => "500",
                        _ => "Default"
                    },
                    (blob, value) =>
                    {
                        // "Default" or any unknown label stores CUnknown. Reading any capacity other
                        // than C150 or C500 shows "Default".
                        blob.Stacking.CashboxCapacity = value switch
                        {
                            "150" => (ushort)CashboxCapacities.C150,
                            "500" => (ushort)CashboxCapacities.C500,
                            _ => (ushort)CashboxCapacities.CUnknown
                        };
                        return blob;
                    }
                ),
                new Select(
                    new Common(true, ConfigurationGroups.All, "Bezel Width", "Width of bezel and internal rail system", RequiredDongleAccess: ToolsModes.Advanced),
                    new List<Choice>
                    {
                        new("68mm", "68mm Bezel"),
                        new("72mm", "72mm Bezel"),
                        new("78mm", "78mm Bezel"),
                        new("Unknown", "Unknown Bezel Size"),
                    },
                    "68mm",
                    blob => (RailSizes)blob.Stacking.RailSizeMm switch
                    {
                        RailSizes.B68 => "68mm",
                        RailSizes.B72 => "72mm",
                        RailSizes.B78 => "78mm",
                        _ => "Unknown"
                    },
                    (blob, value) =>
                    {
                        // The reader maps through RailSizes, so the same members are stored here
                        // for a value to read back as the same label. Any other label stores
                        // BUnknown (0).
                        blob.Stacking.RailSizeMm = value switch
                        {
                            "68mm" => (ushort)RailSizes.B68,
                            "72mm" => (ushort)RailSizes.B72,
                            "78mm" => (ushort)RailSizes.B78,
                            _ => (ushort)RailSizes.BUnknown
                        };

                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.All, "Lock On Cheat", "How to respond to cheating attempts"),
                    "On", "Acceptor will automatically turn itself off for a period of time if a number of cheat attempts are detected.",
                    "Off", "Acceptor will stay in service regardless of detected cheat attempts.",
                    false,
                    blob => blob.Security.LockOnCheat,
                    (blob, value) =>
                    {
                        blob.Security.LockOnCheat = value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.All, "Randomized Lockout Period", "Control the Cheat Lock Mode period."),
                    "On", "When Cheat Lockout mode is active, the lockout period will be a random number of minutes between 3 and 10",
                    "Off", "When Cheat Lockout mode is active, the lockout period will always be the same number of minutes",
                    true,
                    blob => blob.Security.RandomizedLockout,
                    (blob, value) =>
                    {
                        blob.Security.RandomizedLockout = value;
                        return blob;
                    }
                ),
                new Numeric(
                    new Common(true, ConfigurationGroups.All, "Cheat Lockout Seconds", "Time in seconds to disable Platinum when excessive cheat attempts are detected"),
                    1, ushort.MaxValue, 60,
                    blob => blob.Security.LockoutSeconds,
                    (blob, value) =>
                    {
                        // The range 1 to 65535 matches ushort, so values inside it survive the
                        // cast unchanged. The default is 60.
                        blob.Security.LockoutSeconds = (ushort)value;
                        return blob;
                    }
                ),
                new Select(
                    new Common(true, ConfigurationGroups.All, "Bill Security", "Control acceptance security by providing more strict control over fraudulent bills"),
                    new List<Choice>
                    {
                        new("Default", "A good balance of acceptance and security"),
                        new("High Acceptance", "In this mode your Platinum will be less strict"),
                        new("High Security", "In this mode your Platinum will be extra vigilant"),
                    },
                    "Default",
                    blob => blob.Security.BillSecurity switch
                    {
                        PlatinumSecurityModes.Default => "Default",
                        PlatinumSecurityModes.Low => "High Acceptance",
                        PlatinumSecurityModes.High => "High Security",
                        _ => "Unknown"
                    },
                    (blob, value) =>
                    {
                        // "High Acceptance" is stored as Low and "High Security" as High. Any
                        // other label stores None, which the reader shows as "Unknown".
                        blob.Security.BillSecurity = value switch
                        {
                            "Default" => PlatinumSecurityModes.Default,
                            "High Acceptance" => PlatinumSecurityModes.Low,
                            "High Security" => PlatinumSecurityModes.High,
                            _ => PlatinumSecurityModes.None
                        };

                        return blob;
                    }
                ),
                new Select(
                    new Common(true, ConfigurationGroups.All, "OAS Security", "Control acceptance security by providing more strict control over mechanical fraud attempts.", RequiredDongleAccess: ToolsModes.AdvancedPlus),
                    new List<Choice>
                    {
                        new("Default", "A good balance of acceptance and security"),
                        new("High Acceptance", "In this mode your Platinum will be less strict"),
                        new("High Security", "In this mode your Platinum will be extra vigilant"),
                    },
                    "Default",
                    blob => blob.Security.OasSecurity switch
                    {
                        PlatinumSecurityModes.Default => "Default",
                        PlatinumSecurityModes.Low => "High Acceptance",
                        PlatinumSecurityModes.High => "High Security",
                        _ => "Unknown"
                    },
                    (blob, value) =>
                    {
                        // Same label-to-mode mapping as Bill Security, but on the separate
                        // OasSecurity field. The final filter drops this item unless the cached
                        // access includes ToolsModes.AdvancedPlus.
                        blob.Security.OasSecurity = value switch
                        {
                            "Default" => PlatinumSecurityModes.Default,
                            "High Acceptance" => PlatinumSecurityModes.Low,
                            "High Security" => PlatinumSecurityModes.High,
                            _ => PlatinumSecurityModes.None
                        };

                        return blob;
                    }
                ),
                new Numeric(
                    new Common(false, ConfigurationGroups.All, "OAS Sensitivity", "Higher values mean higher sensitivity to fishing attempt detection. 0 means use defaults.", RequiredDongleAccess: ToolsModes.Advanced),
                    0, ushort.MaxValue, 0,
                    blob => blob.Security.OasSensitivity,
                    (blob, value) =>
                    {
                        // The range 0 to 65535 fits the ushort cast. The default of 0 is the value
                        // the help text describes as using defaults.
                        blob.Security.OasSensitivity = (ushort)value;
                        return blob;
                    }
                ),
                new Select(
                    new Common(true, ConfigurationGroups.All, "Enabled Directions", "What bill directions to support"),
                    new List<Choice>
                    {
                        new("All Directions", "Accept all bills regardless of feed direction"),
                        new("Left Up Only", "Accept bills only if they're inserted in the left up direction")
                    },
                    "All Directions",
                    blob => blob.Security.DirectionsEnabled switch
                    {
                        PlatinumEnabledDirections.All => "All Directions",
                        PlatinumEnabledDirections.LeftUp => "Left Up Only",
                        _ => "Unknown"
                    },
                    (blob, value) =>
                    {
                        // Any label other than the two choices stores None, which reads back as
                        // "Unknown".
                        blob.Security.DirectionsEnabled = value switch
                        {
                            "All Directions" => PlatinumEnabledDirections.All,
                            "Left Up Only" => PlatinumEnabledDirections.LeftUp,
                            _ => PlatinumEnabledDirections.None
                        };

                        return blob;
                    }
                ),
                new Select(
                    new Common(true, ConfigurationGroups.Pulse, "Pulse Mode", "Host mode required by host machine.", null, default, true),
                    new List<Choice>
                    {
                        new("Always Enabled", "Platinum is always enabled regardless of host control line"),
                        new("Host Enabled", "The host must enable Platinum."),
                        new("Multipulse Always Enabled", "Platinum is always enabled regardless of host control line.", true, new Revlev(0, 123, 0)),
                        new("Multipulse Host Enabled", "The host must enable Platinum.", true, new Revlev(0, 123, 0)),
                    },
                    "Host Enabled",
                    blob => blob.Pulse.PlatinumPulseMode switch
                    {
                        PlatinumPulseModes.Always => "Always Enabled",
                        PlatinumPulseModes.Host => "Host Enabled",
                        PlatinumPulseModes.MultiAlways => "Multipulse Always Enabled",
                        PlatinumPulseModes.MultiHost => "Multipulse Host Enabled",
                        _ => "Unknown"
                    },
                    (blob, value) =>
                    {
                        // The label is mapped into a local first, so the check below can still see
                        // the mode the blob held before this change.
                        var newPlatinumPulseMode = value switch
                        {
                            "Always Enabled" => PlatinumPulseModes.Always,
                            "Host Enabled" => PlatinumPulseModes.Host,
                            "Multipulse Always Enabled" => PlatinumPulseModes.MultiAlways,
                            "Multipulse Host Enabled" => PlatinumPulseModes.MultiHost,
                            _ => PlatinumPulseModes.None
                        };

                        // Timings are reset only when the blob's Revision is below 13 and the mode
                        // moves from a multipulse mode to a standard one. With Revision 12 and
                        // MultiHost changing to "Host Enabled", PulseTimes is replaced. With
                        // Revision 13, or MultiHost to MultiAlways, it is kept.
                        if (13 > blob.Revision && blob.Pulse.PlatinumPulseMode is
                                PlatinumPulseModes.MultiHost or PlatinumPulseModes.MultiAlways
                            && newPlatinumPulseMode is
                                PlatinumPulseModes.Always or PlatinumPulseModes.Host)
                        {
                            // Replaces the whole PulseTimes array with Timing.FastArray. Any
                            // per-slot pulse counts or multipulse speeds edited earlier are
                            // discarded.
                            blob.Pulse.PulseTimes = ConfigurationBlob.PulseOptions.Timing.FastArray;
                        }

                        // Written after the check, because the check relies on the old mode.
                        blob.Pulse.PlatinumPulseMode = newPlatinumPulseMode;

                        return blob;
                    }
                ),
                new Numeric(
                    new Common(true, ConfigurationGroups.Pulse, "Pulses Per Credit", "Count of pulses generated per unit of credit", Tags: new []{ "Standard Pulse Only"}),
                    1, 127, 1,
                    blob => blob.Pulse.PulsesPerCredit,
                    (blob, value) =>
                    {
                        // The range 1 to 127 keeps the byte cast lossless.
                        blob.Pulse.PulsesPerCredit = (byte)value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.Pulse, "Invert Credit Line", "Control the logic high mode for the pulse credit line"),
                    "On", "The pulse credit line will treat logic low as credit pulses", "Off", "The pulse credit line will treat logic high as credit pulses",
                    false,
                    blob => blob.Pulse.InvertCreditLine,
                    (blob, b) =>
                    {
                        blob.Pulse.InvertCreditLine = b;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(false, ConfigurationGroups.Pulse, "Enable 5V Line", "5V pulse credit line configuration"),
                    "On", "The 5V credit line will be enabled", "Off", "The 5V credit line will be disabled",
                    false,
                    blob => blob.Pulse.Enable5vLine,
                    (blob, b) =>
                    {
                        blob.Pulse.Enable5vLine = b;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.Pulse, "Invert Enable Lines", "Pulse enable line configuration."),
                    "On", "The pulse enable line will be inverted", "Off", "The pulse enable line be standard",
                    false,
                    blob => blob.Pulse.InvertEnabledLines,
                    (blob, b) =>
                    {
                        blob.Pulse.InvertEnabledLines = b;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.Pulse, "Invert Inhibit Lines", "Pulse inhibit line configuration"),
                    "On", "The pulse inhibit line will be inverted", "Off", "The pulse inhibit line be standard",
                    false,
                    blob => blob.Pulse.InvertInhibitLines,
                    (blob, b) =>
                    {
                        blob.Pulse.InvertInhibitLines = b;
                        return blob;
                    }
                ),
                new Select(
                    new Common(true, ConfigurationGroups.Pulse, "Pulse Speed", "Pulse speed configuration", Tags: new []{ "Standard Pulse Only"}),
                    new List<Choice>
                    {
                        new("Slow", "Credit pulse is 50ms on, 300ms off"),
                        new("Fast", "Credit pulse is 50ms on, 50ms off")
                    },
                    "Fast",
                    blob =>
                    {
                        // Only a de-assert time of 300 reads as "Slow". 50, or any other value
                        // such as 120, reads as "Fast". The assert time is not consulted.
                        return blob.StandardPulseDeAssertMs switch
                        {
                            50 => "Fast",
                            300 => "Slow",
                            _ => "Fast"
                        };
                    },
                    (blob, value) =>
                    {
                        // Unlike the other selects, an unrecognised label changes neither timing
                        // field and leaves the blob as it was.
                        switch (value)
                        {
                            case "Slow":
                                // Both speeds assert for 50 ms and differ only in the de-assert
                                // time, 300 ms for Slow against 50 ms for Fast.
                                blob.StandardPulseDeAssertMs = 300;
                                blob.StandardPulseAssertMs   = 50;
                                break;
                            case "Fast":
                                blob.StandardPulseDeAssertMs = 50;
                                blob.StandardPulseAssertMs   = 50;
                                break;
                            default:
                                break;
                        }

                        return blob;
                    }
                ),
                new Numeric(
                    new Common(true, ConfigurationGroups.Pulse, "Multipulse Speed High", "Time (ms) for high pulse in multipulse mode", Tags: new []{ "Multipulse Only"}),
                    20, 1000, 300,
                    blob => blob.Pulse.PulseTimes?.FirstOrDefault()?.MsDeAssert ?? -1,
                    (blob, value) =>
                    {
                        // The reader reports -1 when PulseTimes is null or empty, since
                        // FirstOrDefault then yields null. The writer returns early only on null.
                        if (blob.Pulse.PulseTimes is null) return blob;

                        // Edits the first Timing element in place. "Multipulse Speed High" and
                        // "Multipulse Speed Low" both target PulseTimes[0], one setting MsDeAssert
                        // and the other MsAssert.
                        blob.Pulse.PulseTimes[0].MsDeAssert = (ushort)value;
                        return blob;
                    }
                ),
                new Numeric(
                    new Common(true, ConfigurationGroups.Pulse, "Multipulse Speed Low", "Time (ms) for low pulse in multipulse mode", Tags: new []{ "Multipulse Only"}),
                    20, 1000, 20,
                    blob => blob.Pulse.PulseTimes?.FirstOrDefault()?.MsAssert ?? -1,
                    (blob, value) =>
                    {
                        if (blob.Pulse.PulseTimes is null) return blob;

                        blob.Pulse.PulseTimes[0].MsAssert = (ushort)value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(false, ConfigurationGroups.Pog, "Ignore Out of Service Line", "Host out-of-service line configuration"),
                    "On", "Platinum will ignore the host out-of-service line", "Off", "Platinum will react to the host out-of-service line",
                    false,
                    blob => blob.Pog.IgnoreOos,
                    (blob, value) =>
                    {
                        blob.Pog.IgnoreOos = value;
                        return blob;
                    }
                ),
                new Numeric(
                    new Common(false, ConfigurationGroups.Pog, "Pog Credit Repeat", "Honestly we have no idea on this one"),
                    1, 1, 1,
                    blob => blob.Pog.CreditRepeat,
                    (blob, value) =>
                    {
                        // Minimum and maximum are both 1, so 1 is the only value in range. It is
                        // stored as a byte.
                        blob.Pog.CreditRepeat = (byte)value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.Pog, "Skip 2$ Slot", "MARS600 2$ credit handling"),
                    "On", "In MARS600 mode, the 2$ slot will be skipped", "Off", "In MARS600 mode, the 2$ slot will not be skipped",
                    true,
                    blob => blob.Pog.SkipSlot2,
                    (blob, value) =>
                    {
                        blob.Pog.SkipSlot2 = value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.CcTalk, "Encrypted Mode", "ccTalk support encryption with a pre-shared key"),
                    "On", "Use ccTalk in encrypted mode", "Off", "Use ccTalk in plain-text (unencrypted) mode",
                    false,
                    blob => blob.CcTalk.Encrypted,
                    (blob, value) =>
                    {
                        blob.CcTalk.Encrypted = value;
                        return blob;
                    }
                ),
                new Text(
                    new Common(false, ConfigurationGroups.CcTalk, "ccTalk Key", "The pre-shared key to use for your ccTalk bus. This key may be up to 8 characters in length."),
                    8, "",
                    blob => blob.CcTalk.EncryptionKey,
                    (blob, value) =>
                    {
                        // The string is stored as given. The MaxLength of 8 passed above is the
                        // limit the help text states, and no length check happens in this updater.
                        blob.CcTalk.EncryptionKey = value;
                        return blob;
                    }
                ),
                new Numeric(
                    new Common(false, ConfigurationGroups.CcTalk, "ccTalk Address", "The bus address to use for this device on your ccTalk network"),
                    0, 255, 40,
                    blob => blob.CcTalk.OverrideAddress,
                    (blob, value) =>
                    {
                        // The range 0 to 255 fits the byte cast. The default address is 40.
                        blob.CcTalk.OverrideAddress = (byte)value;
                        return blob;
                    }
                ),
                new Select(
                    new Common(false, ConfigurationGroups.CcTalk, "ccTalk Baud Rate", "ccTalk serial baud rate"),
                    new List<Choice>
                    {
                        new("4800", "Use 4800 baud mode (slow)"),
                        new("9600", "Use 9600 baud mode (default)"),
                        new("Default", "Unknown Baud rate will use default configuration (9600)"),
                    },
                    "9600",
                    blob => blob.CcTalk.OverrideBaudRate switch
                    {
                        4800 => "4800",
                        9600 => "9600",
                        _ => "Default"
                    },
                    (blob, value) =>
                    {
                        // "Default" and any other label store 9600. A stored rate other than 4800
                        // or 9600 reads as "Default".
                        blob.CcTalk.OverrideBaudRate = value switch
                        {
                            "4800" => 4800,
                            "9600" => 9600,
                            _ => 9600
                        };
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(false, ConfigurationGroups.CcTalk, "Multi-drop Mode", "Run multiple peripherals on your ccTalk bus"),
                    "On", "Run multiple peripherals on your ccTalk bus", "Off", "Run only one peripheral on your ccTalk bus",
                    false,
                    blob => blob.CcTalk.UseMultiDropMode,
                    (blob, value) =>
                    {
                        blob.CcTalk.UseMultiDropMode = value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(false, ConfigurationGroups.CcTalk, "8-bit CRC", "Use 8-bit CRC instead of 16-bit CRC"),
                    "On", "Use ccTalk with an 8-bit CRC", "Off", "Use ccTalk with a 16-bit CRC",
                    false,
                    blob => blob.CcTalk.Use8BitCrc,
                    (blob, value) =>
                    {
                        blob.CcTalk.Use8BitCrc = value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(false, ConfigurationGroups.CcTalk, "Dedicated Rx/Tx", "Use dedicated Rx/Tx lines instead of a loopback"),
                    "On", "Use ccTalk with separate Rx and Tx line", "Off", "Use ccTalk in loopback mode",
                    false,
                    blob => blob.CcTalk.UseDedicatedRxTx,
                    (blob, value) =>
                    {
                        blob.CcTalk.UseDedicatedRxTx = value;
                        return blob;
                    }
                ),
                new Bitmask(
                    new Common(true, ConfigurationGroups.Rs232, "RS232 Enable Mask", "Permanently enable or disable bills in RS-232 mode"),
                    blob => blob.Rs232.Skip2 ? rs232BillNamesSkip2Slot : rs232BillNames,
                    new List<bool>
                    {
                        false, false, false, false, false, false, false
                    },
                    blob =>
                    {
                        // Bit i of EnableMask becomes entry i, for bits 0 to 6. A mask of 5 reads
                        // as [true, false, true, false, false, false, false]. Bit 7 is never read.
                        var ret = new bool[7];
                        var val = blob.Rs232.EnableMask;
                        for (var i = 0; i < 7; i++) ret[i] = (val & (1 << i)) != 0;
                        return ret;
                    },
                    (blob, value) =>
                    {
                        // Reads the first seven entries of the incoming list, and fewer than seven
                        // throws. Extra entries are ignored. Since only bits 0 to 6 are set, bit 7
                        // of the stored byte is always written as 0.
                        var list = value.ToList();
                        var val  = 0;
                        for (var i = 0; i < 7; i++)
                            if (list[i])
                                val |= 1 << i;
                        blob.Rs232.EnableMask = (byte)val;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.Rs232, "Force Escrow Mode", "Force escrow mode to be enabled at all times"),
                    "On", "RS-232 will always operate in escrow mode", "Off", "RS-232 will be enabled at the host's request",
                    false,
                    blob => blob.Rs232.EscrowMode,
                    (blob, b) =>
                    {
                        blob.Rs232.EscrowMode = b;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.Rs232, "USB Mode", "Use USB serial port for RS-232 host protocol"),
                    "On", "RS-232 will operate on USB port", "Off", "RS-232 will operate on 18-pin harness",
                    false,
                    blob => blob.Rs232.UseUsbSerial,
                    (blob, b) =>
                    {
                        blob.Rs232.UseUsbSerial = b;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.Rs232, "Skip 2$ Slot", "RS-232 mode 2$ credit handling", null, default, true),
                    "On", "In RS-232 mode, the 2$ slot will be skipped", "Off", "In RS-232 mode, the 2$ slot will not be skipped",
                    true,
                    blob => blob.Rs232.Skip2,
                    (blob, b) =>
                    {
                        // Besides storing the flag, Skip2 decides which label list the RS232
                        // Enable Mask shows, because its BitLabels function reads this field from
                        // the blob.
                        blob.Rs232.Skip2 = b;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(false, ConfigurationGroups.Mdb, "Override Defaults", "Program your own MDB parameters"),
                    "On", "Your custom MDB parameters from this settings page will be used",
                    "Off", "The firmware's default MDB parameters will be used",

                    false,
                    blob => false,
                    (blob, b) => blob
                ),
                new Select(
                    new Common(false, ConfigurationGroups.Mdb, "MDB Feature Level", "Configure for MDB host compatibility"),
                    new List<Choice>
                    {
                        new("Level 1", "Use Level 1 of the MDB Bill Validator protocol"),
                        new("Level 2", "Use Level 2 of the MDB Bill Validator protocol")
                    },
                    "Level 1",
                    blob => blob.Mdb.FeatureLevel switch
                    {
                        1 => "Level 1",
                        2 => "Level 2",
                        _ => "Unknown"
                    },
                    (blob, value) =>
                    {
                        // Any label other than the two levels stores 0, which the reader shows as
                        // "Unknown".
                        blob.Mdb.FeatureLevel = value switch
                        {
                            "Level 1" => 1,
                            "Level 2" => 2,
                            _ => 0
                        };
                        return blob;
                    }
                ),
                new Numeric(
                    new Common(true, ConfigurationGroups.Mdb, "MDB Currency Code", "The MDB currency code in BCD reported to the MDB host in the SETUP message."),
                    0, ushort.MaxValue, 1,
                    blob => blob.Mdb.CurrencyCode,
                    (blob, value) =>
                    {
                        // The number is stored as entered. No BCD conversion happens here, so the
                        // value must already be in the form the host expects.
                        blob.Mdb.CurrencyCode = (ushort)value;
                        return blob;
                    }
                ),
                new Numeric(
                    new Common(true, ConfigurationGroups.Mdb, "MDB Scaling Factor", "The scaling factor reported to the MDB host in the SETUP message."),
                    0, ushort.MaxValue, 1,
                    blob => blob.Mdb.ScalingFactor,
                    (blob, value) =>
                    {
                        blob.Mdb.ScalingFactor = (ushort)value;
                        return blob;
                    }
                ),
                new Numeric(
                    new Common(true, ConfigurationGroups.Mdb, "MDB Decimal Places", "The decimal places reported to the MDB host in the SETUP message."),
                    0, 255, 1,
                    blob => blob.Mdb.DecimalPlaces,
                    (blob, value) =>
                    {
                        blob.Mdb.DecimalPlaces = (byte)value;
                        return blob;
                    }
                ),
                new Bitmask(
                    new Common(false, ConfigurationGroups.Mdb, "MDB Bill Security", "The bill security mask to report to your MDB host during SETUP. A checked box means high security while unchecked means low security."),
                    blob => new List<string>
                    {
                        "Bill 1", "Bill 2", "Bill 3", "Bill 4", "Bill 5", "Bill 6", "Bill 7", "Bill 8",
                        "Bill 9", "Bill 10", "Bill 11", "Bill 12", "Bill 13", "Bill 14", "Bill 15", "Bill 16"
                    },
                    new List<bool>
                    {
                        false, false, false, false, false, false, false, false,
                        false, false, false, false, false, false, false, false
                    },
                    blob =>
                    {
                        // Bit i of BillSecurity becomes "Bill i+1". A value of 5 checks Bill 1 and
                        // Bill 3.
                        var val = blob.Mdb.BillSecurity;
                        var ret = new bool[16];
                        for (var i = 0; i < 16; i++) ret[i] = (val & (1 << i)) != 0;
                        return ret;
                    },
                    (blob, value) =>
                    {
                        // Needs at least sixteen entries, or list[i] throws. Entry i sets bit i,
                        // and unchecked entries leave their bits 0.
                        var list = value.ToList();
                        var val  = 0;
                        for (var i = 0; i < 16; i++)
                            if (list[i])
                                val |= 1 << i;
                        blob.Mdb.BillSecurity = (ushort)val;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(false, ConfigurationGroups.Mdb, "Unique Serial Number", "Respond to MDB host with a unique or fixed serial number"),
                    "On", "Your device's true serial number will be reported to the host",
                    "Off", "A fixed serial number will be reported to the host",
                    true,
                    blob => blob.Mdb.UseTrueSn,
                    (blob, value) =>
                    {
                        blob.Mdb.UseTrueSn = value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.Mdb, "Escrow Supported", "Force escrow mode to be enabled at all times"),
                    "On", "The host will have the ability to enable escrow for each individual bill through the BILL TYPES message",
                    "Off", "Bills will never be escrowed regardless of the BILL TYPES message",
                    false,
                    blob => blob.Mdb.EscrowMode == 255,
                    (blob, value) =>
                    {
                        // Only 255 reads as On, and any other stored value, such as 1, reads as
                        // Off. Writing Off always stores 0 and writing On always stores 255.
                        blob.Mdb.EscrowMode = value ? (byte)255 : (byte)0;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.Mdb, "Use Hard Reset", "Use hard reset"),
                    "On", "The acceptor does a full reset", "Off", "The acceptor does a soft reset",
                    false,
                    blob => blob.Mdb.UseHardReset,
                    (blob, value) =>
                    {
                        blob.Mdb.UseHardReset = value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.Mdb, "Use Host Timeout", "Use host timeout"),
                    "On", "The acceptor will disable after not receiving a poll message from the host for 7 seconds",
                    "Off", "The acceptor will never disable due to a lack of host messages",
                    false,
                    blob => blob.MdbUseHostTimeout,
                    (blob, value) =>
                    {
                        blob.MdbUseHostTimeout = value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(false, ConfigurationGroups.All, "Barcode Reader", "Enable or disable barcode reader feature"),
                    "On", "Scanning and decoding of barcodes supported", "Off", "Scanning and decoding of barcodes is not supported",
                    false,
                    blob => blob.BarcodeEnabled,
                    (blob, value) =>
                    {
                        blob.BarcodeEnabled = value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(false, ConfigurationGroups.All, "USB True Serial Number", "Enable or disable reporting the device's true serial number as the USB serial number"),
                    "On", "Report device's true serial number to USB host", "Off", "Report 123456789 as the serial number to USB host",
                    false,
                    blob => blob.UsbUseTrueSerialNumber,
                    (blob, value) =>
                    {
                        blob.UsbUseTrueSerialNumber = value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(false, ConfigurationGroups.All, "Low Power Detection", "Control low-power (brown out) detection feature"),
                    "On", "Respond to low-power events", "Off", "Ignore low-power events and shutdown as normal",
                    true,
                    blob => blob.TelBrownOutDetectionEnabled,
                    (blob, value) =>
                    {
                        blob.TelBrownOutDetectionEnabled = value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.All, "High Uptime Mode", "If a unit is attempting to clear a jam that has passed the lever and can't get the note out, if this configurable is on the unit will attempt to stack the note in order to stay in service. If this configurable is off the unit will go out of service.", RequiredDongleAccess: ToolsModes.AdvancedPlus),
                    "On", "Prefer to stay in service by clearing jams more aggressively", "Off", "Default behavior makes a best effort to clear jam",
                    false,
                    blob => blob.StealIfJamJogOvershotLever,
                    (blob, value) =>
                    {
                        blob.StealIfJamJogOvershotLever = value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.Pog, "MARS 600 Use USB", "Control MARS 600 use USB"),
                    "On", "Use USB for MARS 600", "Off", "Use 18pin I/O port for MARS 600",
                    false,
                    blob => blob.MarsUseUsbSerial,
                    (blob, value) =>
                    {
                        blob.MarsUseUsbSerial = value;
                        return blob;
                    }
                ),
                new Numeric(
                    new Common(true, ConfigurationGroups.All, "Punch Home Timeout Ms", "The time in milliseconds added to the empty cashbox punch time for cashbox full detection", new Revlev(0, 133, 0), RequiredDongleAccess: ToolsModes.Advanced),
                    0, 5000, 0,
                    blob => (int)blob.PunchHomeTimeoutMs,
                    (blob, value) =>
                    {
                        // The range 0 to 5000 means the uint stored here always fits back into the
                        // int the reader returns.
                        blob.PunchHomeTimeoutMs = (uint)value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.Rs232, "Report Cheat Attempts", "Report cheat attempts to the host"),
                    "On", "Cheat attempts will be reported to the host.", "Off", "Cheat attempts will not be reported to the host",
                    true,
                    blob => blob.ReportCheat,
                    (blob, value) =>
                    {
                        blob.ReportCheat = value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.All, "Use 30pin I/O", "Internal command to turn on and off the 30pin I/O port", new Revlev(0, 136, 0), RequiredDongleAccess: ToolsModes.Advanced),
                    "On", "Use 30pin I/O port", "Off", "Do not use 30pin I/O port",
                    false,
                    blob => blob.Use30PinIO,
                    (blob, value) =>
                    {
                        blob.Use30PinIO = value;
                        return blob;
                    }
                ),
                new Boolean(
                    new Common(true, ConfigurationGroups.Mdb, "Force Enable at Power Up", "MDB will be forced to enable at power up", new Revlev(0, 136, 0)),
                    "On", "MDB will be forced to enable at power up", "Off", "MDB will not be forced to enable at power up",
                    false,
                    blob => blob.ForceEnablePowerUp,
                    (blob, b) =>
                    {
                        blob.ForceEnablePowerUp = b;
                        return blob;
                    }
                )
            };

            // Generates a pulse-count item and a pulse-channel item for each bill name, where i is
            // the bill's position in billNames. The default count is max(1, i×10): 1 for the first
            // bill, 10 for the second and 20 for the third.
            var list       = billNames.Select((string x, int i) =>
            {
                var itemNumeric = new Numeric(
                    new Common(true, ConfigurationGroups.Pulse, $"{x} Pulse Count",
                        $"Set the pulse count for {x}", Tags: new []{ "Multipulse Only"}),
                    1, 65535, Math.Max(1, i * 10),
                    blob =>
                    {
                        // The pulse slot is the bill's denomination minus one. The denominations
                        // are taken in first-appearance order, not the sorted order used for the
                        // names. For denominations [2, 1, 2, 3] the distinct list is [2, 1, 3], so
                        // bill 0 uses slot 1 and bill 1 uses slot 0. A slot outside PulseTimes,
                        // like a missing PulseTimes, reads as -1, as the writer leaves it alone.
                        var slot = denomGroups.Distinct().ToArray()[i] - 1;
                        if (blob.Pulse.PulseTimes == null || slot < 0 || slot >= blob.Pulse.PulseTimes.Length)
                            return -1;
                        return blob.Pulse.PulseTimes[slot].PulseCount;
                    },
                    (blob, value) =>
                    {
                        // Recomputes the same slot as the reader. When PulseTimes is null, the
                        // length comparison is false rather than true, so the early return here is
                        // skipped and the null is caught at the timing check.
                        var slot = denomGroups.Distinct().ToArray()[i] - 1;
                        if (slot < 0 || slot >= blob.Pulse.PulseTimes?.Length) return blob;
                        var timing = blob.Pulse.PulseTimes?[slot];
                        if (timing == null) return blob;
                        // Puts a new Timing into the slot, copying both times from the old one and
                        // setting only PulseCount. The range 1 to 65535 keeps the ushort cast
                        // lossless.
                        if (blob.Pulse.PulseTimes != null)
                            blob.Pulse.PulseTimes[slot] = new ConfigurationBlob.PulseOptions.Timing
                            {
                                MsDeAssert = timing.MsDeAssert,
                                MsAssert   = timing.MsAssert,
                                PulseCount = (ushort)value
                            };
                        return blob;
                    }
                );

                // The channel lives at PulseCreditLine[i], indexed by bill position rather than by
                // the denomination slot the pulse count uses. For denominations [2, 1], bill 0
                // keeps its count in slot 1 but its channel at index 0.
                var itemEnum = new Select(
                    new Common(currencies.Count > 1, ConfigurationGroups.Pulse, $"{x} Pulse Channel",
                        $"Set the pulse channel for {x}", new Revlev(0, 135, 0), Tags: new []{ "Multipulse Only"}),
                    new List<Choice>
                    {
                        new("A", "Use Channel A (0)"), new("B", "Use Channel B (1)"),
                        new("C", "Use Channel C (2)")
                    },
                    "A",
                    blob =>
                    {
                        // Values 0, 1 and 2 map to A, B and C, and any other stored value reads as
                        // "A".
                        return blob.PulseCreditLine[i] switch
                        {
                            0 => "A",
                            1 => "B",
                            2 => "C",
                            _ => "A"
                        };
                    },
                    (blob, value) =>
                    {
                        // An unrecognised label stores 0, the same as "A".
                        blob.PulseCreditLine[i] = value switch
                        {
                            "A" => 0,
                            "B" => 1,
                            "C" => 2,
                            _ => 0
                        };
                        return blob;
                    }
                );

                // Pairs the two items so the loop below can add them next to each other.
                return new
                {
                    Numeric = itemNumeric,
                    Select  = itemEnum
                };
            }).ToList();

            list.ForEach(item =>
            {
                // After the fixed items, each bill contributes its pulse count followed by its
                // pulse channel, in bill order.
                configurables.Add(item.Numeric);
                configurables.Add(item.Select);
            });

            // MDB credit config
            byte[] defaultMdbCredits = [ 2, 5, 10, 20, 50, 100, 200, 250 ];

            var billNamesMdb = billNames.ToList();

            // The slot is taken from the denomination, as with pulse counts, so a bill with
            // denomination 5 reads and writes MdbCredits[4]. The Select is lazy and runs when
            // ToList is called below.
            var mdbCreditNumerics = billNamesMdb.Select((x, i) => new Numeric(
                    new Common(true, ConfigurationGroups.Mdb, $"MDB Credits {x}", $"MDB credit value for {x}"),
                    0, 255, defaultMdbCredits.Length > i ? defaultMdbCredits[i] : (byte)1,
                    blob =>
                    {
                        var index = denomGroups.Distinct().ToArray()[i] - 1;
                        // When MdbCredits is null, the length comparison is false and execution
                        // reaches the null check on the next line, which returns -1.
                        if (index < 0 || index >= blob.MdbCredits?.Length) return -1;
                        if (blob.MdbCredits != null) return blob.MdbCredits[index];
                        return -1;
                    },
                    (blob, value) =>
                    {
                        var index = denomGroups.Distinct().ToArray()[i] - 1;
                        if (index < 0 || index >= blob.MdbCredits?.Length) return blob;
                        // The range 0 to 255 keeps the byte cast lossless. A slot outside the
                        // array, or a null array, leaves the blob unchanged.
                        if (blob.MdbCredits != null) blob.MdbCredits[index] = (byte)value;
                        return blob;
                    }
                ));

            mdbCreditNumerics.ToList().ForEach(delegate(Numeric numeric)
            {
                configurables.Add(numeric);
            });

            // An item is kept when its Common.ShowInUi is set and the cached dongle access passes
            // HasFlag for its RequiredDongleAccess. The authorizer is queried once per item, and
            // the surviving items keep their order.
            return (from configurable in configurables.Where(x => x.Common.ShowInUi)
                where Authorizer.GetCachedOrDefault().HasFlag(configurable.Common.RequiredDongleAccess)
                select configurable).ToList();
        }
        /// <summary>
        /// A choice list edited by label. Default, the Initialize result and the Update input are
        /// all label strings matched against Choices.
        /// </summary>
        public record Select(Common Common, IEnumerable<Choice> Choices, string Default, Func<ConfigurationBlob, string> Initialize, Func<ConfigurationBlob, string, ConfigurationBlob> Update) : ConfigurableDefinition(Common);
    
        /// <summary>
        /// A bounded integer. Readers in this file return -1 when the backing slot is missing, and
        /// writers cast the value down to the field's width.
        /// </summary>
        public record Numeric(Common Common, int Minimum, int Maximum, int Default, Func<ConfigurationBlob, int> Initialize, Func<ConfigurationBlob, int, ConfigurationBlob> Update) : ConfigurableDefinition(Common);
        
        /// <summary>
        /// A flag shown with two labels and help texts. Initialize and Update carry the raw bool.
        /// </summary>
        public record Boolean(Common Common, string TrueLabel, string TrueHelpText, string FalseLabel, string FalseHelpText, bool Default, Func<ConfigurationBlob, bool> Initialize, Func<ConfigurationBlob, bool, ConfigurationBlob> Update) : ConfigurableDefinition(Common);
        
        /// <summary>
        /// A string with a maximum length. Default and the updater value are plain strings.
        /// </summary>
        public record Text(Common Common, int MaxLength, string Default, Func<ConfigurationBlob, string> Initialize, Func<ConfigurationBlob, string, ConfigurationBlob> Update) : ConfigurableDefinition(Common);
        
        /// <summary>
        /// A list of bits. BitLabels is a function of the blob, so labels can depend on its
        /// contents, as the RS232 mask does through Skip2. In the shown uses the Default lists have
        /// 7 and 16 entries.
        /// </summary>
        public record Bitmask(Common Common, Func<ConfigurationBlob, IEnumerable<string>> BitLabels, IEnumerable<bool> Default, Func<ConfigurationBlob, IEnumerable<bool>> Initialize, Func<ConfigurationBlob, IEnumerable<bool>, ConfigurationBlob> Update) : ConfigurableDefinition(Common);
    }
}
