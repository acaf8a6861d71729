/*
 * Windows path lookup for pairing a device's two channels; no preexisting devices are reported.
 */
using ZenvoVo.Platinum.IO;

namespace ZenvoVo.Platinum.ConnectionManager.UsbBond;

class WinUsbBond : IUsbBond
{
    public string GetDevicePath(PlatinumBulkDevice handle)
    {
        var busPath = string.Empty;
        var busPathStr =
            handle.DeviceName.Split(new[] { '#' }, StringSplitOptions.None).ElementAtOrDefault(2);
        if (!string.IsNullOrEmpty(busPathStr))
        {
            // The path is the third '#' field up to its last '&', so "6&1a&0&0000" gives "6&1a&0";
            // otherwise it is empty.
            var busIndex = busPathStr.LastIndexOf('&');
            busPath = busIndex < 0 ? string.Empty : busPathStr.Substring(0, busIndex);
        }

        return busPath;
    }

    public IEnumerable<int> GetExistingDevices()
    {
        yield break;
    }
}
