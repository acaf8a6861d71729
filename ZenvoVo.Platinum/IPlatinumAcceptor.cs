using System;
using System.Threading.Tasks;
using ZenvoVo.Core;
using ZenvoVo.Platinum.Configuration;
using ZenvoVo.Platinum.ConnectionManager;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum
    {
    /// <summary>
    /// Create Platinum Device Client
    /// </summary>
    public interface IPlatinumAcceptor : IDisposable, IProgrammable
        {

        /// <summary>
        /// Checks that the device is connected and ready for commands
        /// </summary>
        bool IsDeviceReady { get; }

        /// <summary>
        /// Return Interface Id for Platinum
        /// </summary>
        // ReSharper disable once InconsistentNaming
        int InterfaceId { get; }

        /// <summary>
        /// Gets the firmware revision.
        /// </summary>
        Revlev FirmwareRevision { get; }

        /// <summary>
        /// Gets the USB Serial Number.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        string UsbSerialNumber { get; }

        /// <summary>
        /// Writes the configuration.
        /// </summary>
        /// <param name="config">Configuration set to write.</param>
        /// <returns>Task&lt;ReturnCode&gt;.</returns>
        Task<ReturnCode> WriteConfigurationAsync(BinaryFile config);

        /// <summary>
        /// Writes the configuration.
        /// </summary>
        /// <param name="config">Configuration set to write.</param>
        /// <returns>Task&lt;ReturnCode&gt;.</returns>
        Task<ReturnCode> WriteConfigurationAsync(ConfigurationBlob config);

        /// <summary>
        /// Reads the configuration.
        /// </summary>
        /// <returns>Configuration read from the device.</returns>
        Task<ConfigurationBlob> ReadConfigurationAsync();

        /// <summary>
        /// Flashes the update target asynchronous.
        /// </summary>
        /// <param name="firmware">The firmware.</param>
        /// <param name="connectionManager">The connection manager.</param>
        /// <param name="monitor">The monitor.</param>
        /// <param name="timeout">Timeout</param>
        /// <returns>Task&lt;ReturnCode&gt;.</returns>
        Task<ReturnCode> FlashUpdateTargetAsync(BinaryFile firmware,
            IConnectionManager connectionManager,
            IProgressMonitor monitor,
            TimeSpan timeout);

        /// <summary>
        /// Gets the firmware revision.
        /// </summary>
        /// <returns>Task&lt;Revlev&gt;.</returns>
        Task<Revlev> GetFirmwareRevisionAsync();

        /// <summary>
        /// Gets the firmware information.
        /// </summary>
        /// <returns>FirmwareInfo.</returns>
        Task<FirmwareInfo> GetFirmwareInfoAsync();

        /// <summary>
        /// Gets the serial number
        /// </summary>
        /// <returns>Serial number</returns>
        Task<string> GetSerialNumberAsync();

        /// <summary>
        /// Set the serial number. Can only be written once.
        /// </summary>
        /// <param name="serialNumber">The serial number</param>
        Task<ReturnCode> SetSerialNumberAsync(string serialNumber);

        /// <summary>
        /// Pings the end point.
        /// </summary>
        /// <returns>Task&lt;ReturnCode&gt;.</returns>
        Task<ReturnCode> PingAsync();

        /// <summary>
        /// Resets the device.
        /// </summary>
        Task<ReturnCode> Reboot();

        /// <summary>
        /// Sets the ram flags.
        /// </summary>
        /// <param name="target">Target for the flags</param>
        /// <param name="flags">Flags to set</param>
        /// <returns>Result code</returns>
        Task<ReturnCode> SetRamFlagsAsync(
            RamFlagTarget target,
            RamFlags flags);

        /// <summary>
        /// Get the bootloader revision
        /// </summary>
        /// <returns>The bootloader revision</returns>
        Task<Revlev> GetBootloaderRevisionAsync();

        /// <summary>
        /// Get the unique ID of the board.
        /// </summary>
        /// <returns>The unit's unique ID</returns>
        Task<string> ReadUniqueIdAsync();
        }
    }
