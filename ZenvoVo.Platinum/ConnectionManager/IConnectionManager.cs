/*
 * Declares a disposable manager whose WaitForDevice task completes with state-change details for a
 * device of the requested type. The serial number and minimum firmware arguments are optional and
 * default to null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZenvoVo.Platinum.ConnectionManager
    {
    public enum DeviceType
        {
        /// <summary>
        /// Any is 0, the default value of the enum.
        /// </summary>
        Any = 0,
        Acceptor = 1,
        Bootloader = 2,
        }

    public interface IConnectionManager : IDisposable
        {
        Task<DeviceStateChangedEventArgs> WaitForDevice(DeviceType type,
            CancellationToken cancellationToken,
            string serialNumber = null,
            Revlev minFirmware = null);
        }
    }
