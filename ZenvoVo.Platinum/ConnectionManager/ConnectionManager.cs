using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.IO.Bulk;
using ZenvoVo.Platinum.ConnectionManager.UsbBond;
using ZenvoVo.Platinum.IO;

namespace ZenvoVo.Platinum.ConnectionManager;

/// <summary>
///     Monitors the system for USB device changes limited to the Platinum bootloader and Platinum Acceptor devices
/// </summary>
public class ConnectionManager : IConnectionManager, IDisposable
{
    private const string BootloaderDeviceName = "Platinum Bootloader";
    private static readonly ILog Logger = LogProvider.For<ConnectionManager>();
    /// <summary>
    /// Only fully paired acceptors are queued here. WaitForDevice drains it and puts back the keys
    /// it examined but rejected. Bootloaders only ever go into DeviceMap.
    /// </summary>
    private readonly ConcurrentQueue<DeviceKey> _deviceKeys;
    private readonly IUsbBond _usbBond;
    private bool _disposed;
    /// <summary>
    /// Holds the first USB channel of an acceptor, keyed by bus path, until the second channel with
    /// the same path arrives.
    /// </summary>
    private readonly Dictionary<string, PlatinumBulkDevice> _partialDevices;
    private readonly TimeSpan _setupDelay = TimeSpan.FromMilliseconds(100);

    /// <summary>
    ///     Listens to device notifications from ZenvoVo.Bulk and initiates setup if a device is found
    /// </summary>
    public ConnectionManager()
    {
        DeviceMap = new ConcurrentDictionary<DeviceKey, DeviceStateChangedEventArgs>();
        _deviceKeys = [];
        _partialDevices = new Dictionary<string, PlatinumBulkDevice>();
        // The platform choice decides how device paths are parsed and whether devices that are
        // already connected get enumerated.
        _usbBond = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) switch
        {
            false => new LinuxUsbBond(),
            true => new WinUsbBond()
        };

        // Subscribing before the delayed enumeration means an arrival in between still raises an
        // event. This relies on Startup ignoring an index that is already open.
        UsbBulkManager.OnDeviceNotification += DeviceAdded;

        UsbBulkManager.Instance.AddAllowedDeviceItem(5840, 3739);

        // Existing devices are set up on a background task after _setupDelay. The constructor
        // returns first, so DeviceMap can still be empty just after construction.
        _ = Task.Run(async () =>
        {
            await Task.Delay(_setupDelay);
            var existingDevices = _usbBond.GetExistingDevices();
            foreach (var device in existingDevices) lock (_partialDevices) Startup(device);
        });
    }

    /// <summary>
    ///     Enumerates through all known devices and allows the user to query for device capabilities
    /// </summary>
    public ConcurrentDictionary<DeviceKey, DeviceStateChangedEventArgs> DeviceMap { get; }

    /// <summary>
    ///     Monitors connected devices until an available device is found or the operation is cancelled
    /// </summary>
    /// <param name="type">
    ///     <see cref="DeviceType" />
    /// </param>
    /// <param name="cancellationToken">Signalling token</param>
    /// <param name="serialNumber">The serial number; pass NULL to ignore</param>
    /// <param name="minFirmware">The minimum firmware revision; pass NULL to ignore</param>
    /// <returns>
    ///     A <see cref="DeviceStateChangedEventArgs" /> containing an active instance of the discovered device
    /// </returns>
    public Task<DeviceStateChangedEventArgs> WaitForDevice(DeviceType type, CancellationToken cancellationToken,
        string serialNumber = null, Revlev minFirmware = null)
    {
        // Polls every 100 ms until a match is found. Cancelling the token ends the wait with a
        // TaskCanceledException.
        return Task.Run(async () =>
        {
            List<DeviceKey> requeue = new(256);
            try
            {
                // Each device path is tested at most once per call. A device rejected for type,
                // serial or firmware is not probed again during this wait.
                HashSet<string> seenPaths = [];
                while (true)
                {
                    DeviceStateChangedEventArgs match = null;
                    // Scan everything already in DeviceMap first, including bootloaders, which
                    // never pass through _deviceKeys.
                    foreach (var entry in DeviceMap.Values)
                    {
                        if (string.IsNullOrEmpty(entry.DevicePath) || seenPaths.Contains(entry.DevicePath)) continue;
                        seenPaths.Add(entry.DevicePath);
                        if (await MatchesAsync(entry))
                        {
                            match = entry;
                            break;
                        }
                    }

                    if (match != null) return match;

                    // Then take one newly paired acceptor from the queue. A key that is not in the
                    // map, or whose path was already seen, is dropped and not requeued.
                    if (_deviceKeys.TryDequeue(out var deviceKey))
                    {
                        if (DeviceMap.TryGetValue(deviceKey, out match) && !string.IsNullOrEmpty(match.DevicePath) &&
                            !seenPaths.Contains(match.DevicePath))
                        {
                            if (await MatchesAsync(match))
                                return match;
                            // Rejected keys are held back until this call ends, so the loop does
                            // not keep dequeuing the same key.
                            requeue.Add(deviceKey);
                        }
                        else
                        {
                            // Skip the delay and go straight to the next queued key.
                            continue;
                        }
                    }

                    await Task.Delay(TimeSpan.FromMilliseconds(100), cancellationToken);
                    match = null;
                }
            }
            finally
            {
                // Runs on a match, on cancellation or on an exception, so other waiters can still
                // see the rejected keys.
                foreach (DeviceKey deviceKey in requeue)
                    _deviceKeys.Enqueue(deviceKey);
            }
        }, cancellationToken);

        async Task<bool> MatchesAsync(DeviceStateChangedEventArgs args)
        {
            if (args.Device == null) return false;
            var serialMatch = string.IsNullOrEmpty(serialNumber) || serialNumber == args.UsbSerialNumber;
            var deviceTypeMatch = type switch
            {
                DeviceType.Any => serialMatch,
                DeviceType.Bootloader => args.IsBootloader && serialMatch,
                DeviceType.Acceptor => !args.IsBootloader && serialMatch,
                _ => false
            };
            // Firmware is only checked for acceptors that otherwise match. Bootloaders pass
            // without a firmware query.
            if (!deviceTypeMatch || minFirmware == null || args.IsBootloader) return deviceTypeMatch;
            // This asks the device itself, which is why matching is async.
            var fw = await args.Device.GetFirmwareRevisionAsync();
            deviceTypeMatch = fw >= minFirmware;
            if (fw < minFirmware)
                Logger.Warn($"Found device with firmware {fw} but {minFirmware}+ is required");

            return deviceTypeMatch;
        }
    }

    /// <summary>
    ///     Invoked when a device is connected
    /// </summary>
    /// <param name="args">
    ///     <see cref="DeviceStateChangedEventArgs" />
    /// </param>
    public virtual void DeviceArrived(DeviceStateChangedEventArgs args)
    {
        Logger.Debug("{Func} received {Args}", nameof(DeviceArrived), args);
    }

    /// <summary>
    ///     Invoked when a device is removed
    /// </summary>
    /// <param name="args">
    ///     <see cref="DeviceStateChangedEventArgs" />
    /// </param>
    public virtual void DeviceRemoved(DeviceStateChangedEventArgs args)
    {
        Logger.Debug("{Func} received {Args}", nameof(DeviceRemoved), args);
    }

    /// <summary>
    ///     Handles device arrival and establishment of the underlying usb device for communication
    /// </summary>
    /// <param name="sender">The notification source</param>
    /// <param name="e">The device notification</param>
    private void DeviceAdded(object sender, UsbBulkDeviceEventArgs e)
    {
        var operation = e.EventOccurred == UsbBulkDeviceEvent.Arrived ? "Added" : "Removed";
        Logger.Debug("Device {Operation} #{Index}", operation, e.DeviceIndex);
        // Startup runs under this lock here and in the enumeration of existing devices, so the two
        // never pair channels at the same time.
        if (e.EventOccurred == UsbBulkDeviceEvent.Arrived)
            lock (_partialDevices) Startup(e.DeviceIndex);
        else
            Shutdown(e.DeviceIndex);
    }

    /// <summary>
    ///     Begins communication with the device
    /// </summary>
    /// <param name="deviceIndex">Identifier assigned by the usb library</param>
    /// <exception cref="Exception">Thrown when the interface number is not supported</exception>
    private void Startup(int deviceIndex)
    {
        PlatinumBulkDevice handle;
        try
        {
            // Opening an index that is already open throws PTIException.
            handle = new PlatinumBulkDevice(deviceIndex);
        }
        catch (PTIException)
        {
            // If we receive a duplicate event from the ZenvoVo.Bulk, its because the USB driver  is echoing device 
            // discovery notifications after a number of seconds. For the moment we will log the duplicate and 
            // continue without interruption.
            Logger.Warn("Device index {Index} is already open, ignoring", deviceIndex);
            return;
        }

        // NUL padding is replaced and trimmed. The result is used for logging and as the
        // bootloader's device path.
        var deviceName = handle.DeviceName.Replace('\0', ' ').Trim();
        Logger.Debug("USB device: product={Product}, name={Name},id={Id},i_no={INo}", handle.ProductName, deviceName,
            handle.DeviceId, handle.InterfaceNo);

        // A bootloader is keyed by its own DeviceId and is not queued. WaitForDevice finds it only
        // through DeviceMap.
        if (handle.ProductName == BootloaderDeviceName)
        {
            DeviceStateChangedEventArgs e = new(handle, deviceName);
            DeviceKey key = new(DeviceType.Bootloader, handle.DeviceId);
            DeviceMap.TryAdd(key, e);
            DeviceArrived(e);
            return;
        }

        // Both channels of one acceptor share this bus path, which is the pairing key.
        var busPath = _usbBond.GetDevicePath(handle);
        if (string.IsNullOrEmpty(busPath))
        {
            Logger.Error("Unable to parse device path: {DeviceName}", deviceName);
            handle.Dispose();
            return;
        }

        if (_partialDevices.TryGetValue(busPath, out var existing))
        {
            // Interface 0 is transport and interface 1 is events, whichever arrives first. Any
            // other number throws out of the notification handler and leaves the first channel in
            // _partialDevices.
            var (transIf, eventIf) = handle.InterfaceNo switch
            {
                0 => (handle, existing),
                1 => (existing, handle),
                _ => throw new Exception("Unsupported interface ids")
            };
            _partialDevices.Remove(busPath);
            DeviceStateChangedEventArgs e = new(eventIf, transIf, busPath);
            // The acceptor is keyed by the transport channel's DeviceId, so only removal of that
            // index removes it.
            DeviceKey key = new(DeviceType.Acceptor, transIf.DeviceId);
            _deviceKeys.Enqueue(key);
            DeviceMap.TryAdd(key, e);
            DeviceArrived(e);
            Logger.Debug("Found both USB channels for {Path}", busPath);
        }
        else
        {
            Logger.Debug("New partial device, awaiting remaining channel. {Path}", busPath);
            _partialDevices.Add(busPath, handle);
        }
    }

    /// <summary>
    ///     Initiates the shutdown process for the given device
    /// </summary>
    /// <param name="deviceIndex">
    ///     The device whose id was reported in the device notification callback. A value of -1 will
    ///     shutdown all known devices
    /// </param>
    private void Shutdown(int deviceIndex)
    {
        // -1 means every known device. Dispose uses it.
        if (deviceIndex == -1)
        {
            foreach (var handle in _partialDevices.Values) handle.Dispose();
            _partialDevices.Clear();
            foreach (var ev in DeviceMap.Values)
            {
                // Cancel the device's token before listeners are notified.
                if (!ev.Cts.IsCancellationRequested) ev.Cts.Cancel();
                DeviceRemoved(ev);
                ev.Device?.Dispose();
            }

            DeviceMap.Clear();
            return;
        }

        RemoveDeviceByIndex(deviceIndex);
    }

    /// <summary>
    ///     Removes the devices with the given usb handle id
    /// </summary>
    /// <param name="deviceIndex">Identifier assigned by the usb library</param>
    private void RemoveDeviceByIndex(int deviceIndex)
    {
        // A first channel unplugged before its second one arrived is closed and forgotten.
        lock (_partialDevices)
            foreach (var partial in _partialDevices.Where(p => p.Value.DeviceId == deviceIndex).ToList())
            {
                _partialDevices.Remove(partial.Key);
                partial.Value.Dispose();
            }

        // ConcurrentDictionary allows removal while enumerating, and TryRemove skips keys already
        // removed elsewhere. Bootloader and acceptor keys with this index are both removed.
        foreach (var device in DeviceMap.Where(d => d.Key.UsbHandleId == deviceIndex))
            if (DeviceMap.TryRemove(device.Key, out var args))
            {
                // Order is cancel, notify, then dispose, so handlers still get an undisposed
                // Device.
                if (!args.Cts.IsCancellationRequested) args.Cts.Cancel();
                DeviceRemoved(args);
                args.Device?.Dispose();
                Logger.Debug("Removing device {Id}", deviceIndex);
            }
    }

    #region dispose pattern

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     Disposes in-use resources and remove state listeners
    /// </summary>
    /// <param name="disposing">
    ///     <see langword="true" /> if resources should be disposed, <see langword="false" /> otherwise.
    /// </param>
    private void Dispose(bool disposing)
    {
        // Repeated calls do nothing.
        if (_disposed) return;
        if (disposing)
        {
            UsbBulkManager.OnDeviceNotification -= DeviceAdded;
            Shutdown(-1);
        }
        _disposed = true;
    }

    #endregion
}
