/*
 * Extends the bulk device with reads that return parsed server and bootloader replies; the server
 * read's timeout is optional.
 */
using System;
using ZenvoVo.IO.Bulk;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.IO
    {
    public interface IPlatinumBulkDevice : IUsbBulkDevice, IDisposable
        {
        ServerResponse ReadServerResponse(TimeSpan? timeOut = null);

        BootloaderResponse ReadBootloaderResponse(TimeSpan readTimeout);
        }
    }
