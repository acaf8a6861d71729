namespace ZenvoVo.Platinum.Protocol;

public static class EntitlementTypeExtensions
{
    public static Byte[] Serialize(this EntitlementTypes entitlementType)
    {
        // Always four bytes, in the host's byte order per BitConverter.
        return BitConverter.GetBytes((Int32)entitlementType);
    }
}
