/*
 * Keeps one process-wide copy of the device's entitlements, read from and written back through a
 * PlatinumAcceptor. LoadEntitlements fills CanChangeCountry from the device, and UpdateEntitlement
 * edits it in memory. SaveEntitlements then validates each entry against the device's unique id
 * and an HMAC key from ServiceCenterUtility, and writes it back. A later load replaces any edits
 * that were not saved.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Protocol;
using PlatinumTools.Utilities;

namespace PlatinumTools.Models
{
    public class EntitlementManager
    {
        public Entitlement CanChangeCountry { get; set; } = new Entitlement();
        private static readonly EntitlementManager _instance = new EntitlementManager();
        /// <summary>
        /// The private constructor makes Instance the only object, so every caller shares the same
        /// loaded entitlements.
        /// </summary>
        private EntitlementManager() { }
        public static EntitlementManager Instance => _instance;
        public async Task LoadEntitlements(PlatinumAcceptor platinumAcceptor)
        {
            CanChangeCountry = await platinumAcceptor.ReadEntitlementAsync(EntitlementTypes.UpdateAnyCountry);
        }
        /// <summary>
        /// SaveEntitlements iterates this list, so an entitlement missing here is never written
        /// back.
        /// </summary>
        public IEnumerable<Entitlement> GetEntitlements()
        {
            return new List<Entitlement>
            {
                CanChangeCountry
            };
        }
        /// <summary>
        /// Stops at the first non-OK write and returns its code; entries already written stay
        /// written. Any exception, including a failed validation, becomes ERROR_UNKNOWN.
        /// </summary>
        public async Task<ReturnCode> SaveEntitlements(PlatinumAcceptor platinumAcceptor)
        {
            foreach (var entitlement in GetEntitlements())
            {
                try
                {
                    // The device id and HMAC key are fetched again for every entitlement in the
                    // loop.
                    var serialNumber = await platinumAcceptor.ReadUniqueIdAsync();
                    var hmacKey = await ServiceCenterUtility.Instance.GetHmacKey();
                    entitlement.Validate(serialNumber, hmacKey);
                    var returnCode = await platinumAcceptor.WriteEntitlementAsync((EntitlementTypes)entitlement.EntitlementBaseStruct.Type, entitlement);
                    if (returnCode != ReturnCode.OK)
                    {
                        return returnCode;
                    }
                }
                catch (Exception)
                {
                    return ReturnCode.ERROR_UNKNOWN;
                }
            }

            return ReturnCode.OK;
        }

        public void UpdateEntitlement(EntitlementTypes entitlementType, int value)
        {
            switch (entitlementType)
            {
                case EntitlementTypes.UpdateAnyCountry:
                    CanChangeCountry.EntitlementBaseStruct.UsagesLeft = value;
                    break;
                // Any other entitlement type is ignored without error.
                default:
                    break;
            }
        }
    }
}
