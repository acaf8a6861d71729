namespace ZenvoVo.Platinum.Configuration
{
    /// <summary>
    /// Common device functions broken out by device component. Including models
    /// and device types.
    /// </summary>
    public static class PlatinumModel
    {
        /// <summary>
        /// Converts a two-byte model code to the respective PlatinumModels enum value.
        /// Undefined values return PlatinumModels.None.
        /// </summary>
        /// <param name="modelCode">Two-byte model code to convert from</param>
        /// <returns>The corresponding enum value, or None for undefined values</returns>
        public static PlatinumModels GetModel(ushort modelCode)
        {
            // The code is matched as a defined enum value, so only exact listed codes map;
            // combinations and unknowns give None.
            if (System.Enum.IsDefined(typeof(PlatinumModels), modelCode))
            {
                return (PlatinumModels)modelCode;
            }
            return PlatinumModels.None;
        }
    }
}
