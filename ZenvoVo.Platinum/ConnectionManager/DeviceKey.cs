/*
 * Keys the device map by device type plus USB handle id; equality needs both to match, so one
 * handle id can sit under two types.
 */
namespace ZenvoVo.Platinum.ConnectionManager;

public readonly struct DeviceKey : IEquatable<DeviceKey>
{
    public DeviceKey(DeviceType deviceType, int usbHandleId)
    {
        DeviceType = deviceType;
        UsbHandleId = usbHandleId;
    }

    public DeviceType DeviceType { get; }
    public int UsbHandleId { get; }

    public bool Equals(DeviceKey other)
    {
        return DeviceType == other.DeviceType && UsbHandleId == other.UsbHandleId;
    }

    public override bool Equals(object obj)
    {
        return obj is DeviceKey other && Equals(other);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // The type is scaled by 397 before the XOR; a type value 1 with id 5 gives 397 ^ 5 =
            // 392.
            return ((int)DeviceType * 397) ^ UsbHandleId;
        }
    }

    public static bool operator ==(DeviceKey left, DeviceKey right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(DeviceKey left, DeviceKey right)
    {
        return !left.Equals(right);
    }
}
