/*
 * Declares lookups that map a bulk device handle to a path string and list existing devices as
 * integers.
 */
using System.Collections.Generic;
using ZenvoVo.Platinum.IO;

namespace ZenvoVo.Platinum.ConnectionManager.UsbBond
    {
    internal interface IUsbBond
        {
        string GetDevicePath(PlatinumBulkDevice handle);

        IEnumerable<int> GetExistingDevices();
        }
    }
