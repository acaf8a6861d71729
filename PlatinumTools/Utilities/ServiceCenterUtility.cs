using ZenvoVo.Dongle;

namespace PlatinumTools.Utilities;

/// <summary>
/// The service-center rights (editing and signing device entitlements). They follow the dongle:
/// only a dongle with service-center access grants them.
/// </summary>
public class ServiceCenterUtility
{
    public static ServiceCenterUtility Instance { get; } = new();

    private ServiceCenterUtility()
    {
    }

    public async Task<bool> HasAccess(bool refresh)
    {
        return (await Authorizer.GetAccessLevel(refresh)).HasFlag(ToolsModes.ServiceCenter);
    }

    /// <summary>
    /// The key entitlements are signed with. Only a service-center dongle holds it and the dongle
    /// library hands none out, so there is no key and saving entitlements stays refused.
    /// </summary>
    public Task<byte[]?> GetHmacKey() => Task.FromResult<byte[]?>(null);
}
