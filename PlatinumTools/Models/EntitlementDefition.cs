/*
 * Builds the fixed catalog of entitlement definitions the tools offer. Each definition wraps a
 * CommonEntitlement. The Numeric variant adds a default value and a function that reads the live
 * value from an EntitlementManager, so that function returns device data only after the manager's
 * LoadEntitlements has run.
 */
using PlatinumTools.Utilities;
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlatinumTools.Models
{
    public record EntitlementDefition(CommonEntitlement Common)
    {
        /// <summary>
        /// Returns a new list on each call, here holding one numeric entry for the country-change
        /// usage count, with range -1 to 100 and default 0; the query selects every item unchanged.
        /// </summary>
        public static IEnumerable<EntitlementDefition> GetEntitlementDefitions() =>
            (from register in new List<EntitlementDefition>
            {
                new EntitlementDefition.Numeric(new CommonEntitlement("Change Country Firmware", "This entitlement allows the user to change the country of the device, it displays the number of usages left.", -1, 100, ToolsModes.Default, new Revlev(0, 132, 0), ShowInUI: true, EntitlementType: EntitlementTypes.UpdateAnyCountry, IsReadOnly: false), 0,x=>x.CanChangeCountry.EntitlementBaseStruct.UsagesLeft)
            }
             select register).ToList();
        /// <summary>
        /// For the country entry, Initialize returns CanChangeCountry's UsagesLeft from the manager
        /// it is given.
        /// </summary>
        public record Numeric(CommonEntitlement Common, int Default, Func<EntitlementManager, int> Initialize) : EntitlementDefition(Common);
    }
}
