using ZenvoVo.Platinum.IO;

namespace ZenvoVo.Platinum.ConnectionManager;

public sealed class DeviceStateChangedEventArgs : EventArgs
{
    /// <summary>
    /// A null handle leaves Device null, and WaitForDevice never matches such an entry.
    /// </summary>
    public DeviceStateChangedEventArgs(PlatinumBulkDevice bootloaderHandle, string devicePath)
    {
        if (bootloaderHandle != null)
            Device = new PlatinumBootloader(bootloaderHandle);
        Cts = new CancellationTokenSource();
        DevicePath = devicePath;
        UsbSerialNumber = bootloaderHandle?.SerialNumber;
    }

    public DeviceStateChangedEventArgs(IPlatinumBulkDevice eventsHandle, IPlatinumBulkDevice transportHandle, string devicePath)
    {
        // Created before the acceptor so it can be handed the token that removal cancels.
        Cts = new CancellationTokenSource();
        if (eventsHandle != null && transportHandle != null)
            Device = new PlatinumAcceptor(transportHandle, eventsHandle, Cts.Token);
        DevicePath = devicePath;
        // Prefers the events channel's serial number and falls back to the transport channel's.
        UsbSerialNumber = eventsHandle?.SerialNumber ?? transportHandle?.SerialNumber;
    }

    /// <summary>
    ///     Exposes the device state interface
    /// </summary>
    public IPlatinumAcceptor Device { get; }

    /// <summary>
    ///     Represents the unique identifier assigned by the usb powerup descriptor
    /// </summary>
    public string UsbSerialNumber { get; }

    /// <summary>
    ///     Indicates that the device is in a bootload state
    /// </summary>
    public bool IsBootloader => Device is PlatinumBootloader;

    /// <summary>
    ///     Normalized device path
    /// </summary>
    public string DevicePath { get; }
    /// <summary>
    /// Cancelled by ConnectionManager when the device is removed or on full shutdown.
    /// </summary>
    public CancellationTokenSource Cts { get; }
}
