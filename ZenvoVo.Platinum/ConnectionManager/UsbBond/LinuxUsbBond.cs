/*
 * Linux pairing path lookup and startup enumeration of already-attached devices.
 */
using ZenvoVo.Platinum.IO;

namespace ZenvoVo.Platinum.ConnectionManager.UsbBond;

class LinuxUsbBond : IUsbBond
{
    public string GetDevicePath(PlatinumBulkDevice handle)
    {
        var devNameComponents = handle.DeviceName.Split(':');
        // The whole device name is the path only with three or more colon parts led by PLATINUM,
        // in any case; otherwise empty.
        if (devNameComponents.Length < 3) return string.Empty;
        return devNameComponents[0].ToUpperInvariant() != "PLATINUM" ? string.Empty : handle.DeviceName;
    }

    public IEnumerable<int> GetExistingDevices()
    {
        return ZenvoVo.IO.Bulk.UsbBulkManager.Instance.GetAvailableDeviceList();
    }
}
