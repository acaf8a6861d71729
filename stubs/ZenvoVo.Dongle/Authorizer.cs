// Stand-in for the hardware licence dongle library (ZenvoVo.Dongle). No dongle can be attached to
// this stand-in: it always reports that none is present.
namespace ZenvoVo.Dongle;

/// <summary>
/// Access rights that a dongle grants. Names that mean one role share its value.
/// </summary>
[Flags]
public enum ToolsModes
{
    None = 0,
    /// <summary>The level without a dongle: read only.</summary>
    ReadOnlyMode = 1 << 0,
    READ_ONLY = ReadOnlyMode,
    Default = ReadOnlyMode,
    User = 1 << 1,
    READ_AND_WRITE = 1 << 2,
    DealerMode = 1 << 3,
    ServiceCenter = 1 << 4,
    ServiceCenterMode = ServiceCenter,
    Svc = ServiceCenter,
    DeviceService = ServiceCenter,
    FactoryMode = 1 << 5,
    Fact = FactoryMode,
    DeviceFactory = FactoryMode,
    ManufacturerMode = 1 << 6,
    DeveloperMode = 1 << 7,
    Dev = DeveloperMode,
    Developer = DeveloperMode,
    Advanced = 1 << 8,
    AdvancedPlus = 1 << 9,
    CalibrationEditor = 1 << 10,
    G2 = 1 << 11,
    AcceptToClose = 1 << 12,
    CurrencyBlocking = 1 << 13,
    BarcodeBlocking = 1 << 14,
    FULL = 0x7FFF
}

/// <summary>
/// Reads the access level from the dongle. There is never a dongle here, so the level is always
/// <see cref="ToolsModes.Default"/>, the read-only level without one.
/// </summary>
public static class Authorizer
{
    private static ToolsModes? _cached;

    public static Task<ToolsModes> GetAccessLevel(bool refresh)
    {
        if (refresh || _cached == null)
            _cached = ToolsModes.Default;
        return Task.FromResult(_cached.Value);
    }

    public static ToolsModes GetCachedOrDefault() => _cached ?? ToolsModes.Default;

    /// <summary>Id of the attached dongle; null when there is none.</summary>
    public static string DongleId() => null;
}
