using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using CCSWE.Collections.ObjectModel;

using NLog;

using ZenvoVo.Platinum;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.ConnectionManager;

using PlatinumTools.Core;
using PlatinumTools.Core.Events;
using PlatinumTools.Models;

namespace PlatinumTools;

public class ConnectionManager : ZenvoVo.Platinum.ConnectionManager.ConnectionManager
{
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// PublicationOnly may run the constructor more than once under contention, but only one
    /// instance is ever published.
    /// </summary>
    private static readonly Lazy<ConnectionManager> Lazy = new(() => new ConnectionManager(), LazyThreadSafetyMode.PublicationOnly);
    public static ConnectionManager Instance => Lazy.Value;

    private BindableDevice? _selectedDevice;

    // This ensures the connection manager eventhandlers only called once
    private readonly SemaphoreSlim _deviceUpdateSem;

    // Collection of disconnected devices unique by SN. The reason for storing this is so when
    // the user reconnects it will properly opens handles. This is necessary because IG doesn't
    // update USB handles to when a user re-plugs in a device on the same port.
    private readonly Dictionary<string, (int DataChannel, int EventChannel)> _disconnectedDevices = new(128);

    public SynchronizedObservableCollection<BindableDevice> AvailableDevices { get; } = [];

    private ConnectionManager()
    {
        _deviceUpdateSem = new SemaphoreSlim(1, 1);
    }

    public BindableDevice? SelectedDevice
    {
        get => _selectedDevice;
        private set
        {
            // Setting null publishes Detached for the previous selection, and setting a device
            // publishes Selected. Nothing is sent when the device lacks a serial number or path.
            DeviceEventType deviceEvent = value is null ? DeviceEventType.Detached : DeviceEventType.Selected;

            // The old selection must be read before the field is overwritten, or a Detached
            // event would have no device to name.
            BindableDevice? bindable = value ?? _selectedDevice;
            _selectedDevice = value;

            if (!string.IsNullOrEmpty(bindable?.SerialNumber) && !string.IsNullOrEmpty(bindable.DevicePath))
                PubSubManager.Instance.Notify(new DeviceNotificationEvent(deviceEvent, bindable.SerialNumber, bindable.DevicePath));
        }
    }

    public void Init()
    {
        // Replays devices the base class already tracks, each handled as a fresh arrival.
        foreach (var dev in DeviceMap.Values)
            DeviceArrived(dev);

        Log.Info("connection manager initialized");
    }

    public void DisconnectCurrentDevice()
    {
        Log.Info("Manual device disconnection requested");

        // If the selected device has no weak reference don't try to disconnect
        if (SelectedDevice?.Device is null) return;

        // If the acceptor has already been collected, nothing is disconnected.
        if (SelectedDevice.Device.TryGetTarget(out var device))
        {
            if (device is PlatinumAcceptor acceptor)
            {
                string sn = SelectedDevice.SerialNumber;
                int dataIdx = acceptor.DataChannelIndex;
                int eventIdx = acceptor.EventChannelIndex;

                if (!string.IsNullOrEmpty(sn))
                {
                    // A repeat disconnect of the same serial number replaces the stored channels,
                    // since Add throws on a duplicate key.
                    if (_disconnectedDevices.ContainsKey(sn))
                    {
                        Log.Debug("Device {Device} has already been disconnected, purging previous USB handles", SelectedDevice.SerialNumber);
                        _disconnectedDevices.Remove(sn);
                    }

                    // The channel indices are kept before Dispose so ConnectTo can rebuild the
                    // acceptor on the same channels.
                    _disconnectedDevices.Add(sn, (dataIdx, eventIdx));

                    DeviceNotificationEvent @event = new(DeviceEventType.Detached, sn, SelectedDevice.DevicePath);
                    PubSubManager.Instance.Notify(@event);
                }

                acceptor.Dispose();
                // Clearing the selection publishes its own Detached event through the setter.
                SelectedDevice = null;
            }
        }
    }

    public void ConnectTo(BindableDevice? device = null)
    {
        Log.Info("Manual device connection requested for: {Device}", device);

        // If no device were specified, connect to the first device in the collection
        device ??= AvailableDevices.FirstOrDefault();

        // With no devices and nothing selected, both sides are null, so the check below returns
        // early.
        string? sn = device?.SerialNumber;

        // Don't perform any connection operation of the current device is the
        // same as the requested device.
        if (SelectedDevice?.SerialNumber == sn)
        {
            Log.Info("Already connected to requested device, aborting connection");
            return;
        }

        // If the device is disconnected, reconnect it so it can be selected
        if (device is not null && !string.IsNullOrEmpty(sn) && _disconnectedDevices.TryGetValue(sn, out (int DataChannel, int EventChannel) item))
        {
            (int dataIdx, int eventIdx) = item;

            // Only serial numbers recorded by DisconnectCurrentDevice are rebuilt here. Any other
            // device falls through without a change.
            CancellationTokenSource cts = new();
            PlatinumAcceptor acceptor = new(new PlatinumBulkDevice(dataIdx), new PlatinumBulkDevice(eventIdx), cts.Token);

            // Set the target as the wrapped acceptor
            device.Device.SetTarget(acceptor);

            // Selecting publishes Selected, and Attached follows below.
            SelectedDevice = device;
            // Removed so a later request does not rebuild the acceptor again.
            _ = _disconnectedDevices.Remove(sn);

            DeviceNotificationEvent @event = new(DeviceEventType.Attached, sn, device.DevicePath);
            PubSubManager.Instance.Notify(@event);

            Log.Debug("Device {Device} has been manually connected", SelectedDevice);
        }
    }

    public override void DeviceArrived(DeviceStateChangedEventArgs args)
    {
        // Perform async operations not on the main/UI thread
        Task.Run(async () => {
            IPlatinumAcceptor? p = args.Device;
            if (p is null) return;

            // A read that throws is logged and leaves the value a failed read gives, so the device
            // is still listed.
            Revlev rev = new();
            string sn = string.Empty;
            try
            {
                rev = await p.GetFirmwareRevisionAsync();
                sn = await p.GetSerialNumberAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "failed to read the arriving device: {Message}", ex.Message);
            }

            DeviceNotificationEvent @event = new(DeviceEventType.Attached, sn, args.DevicePath);

            Log.Info("Device detected: FW {Revelev} SN={SerialNumber}", rev, sn);

            // A weak reference, so the bound list does not keep the acceptor alive on its own.
            BindableDevice device = new(new WeakReference<IPlatinumAcceptor>(p), args.Cts, sn, args.DevicePath);

            // Marshal the device to the UI thread for proper data binding support
            Application.Current.Dispatcher.Invoke(() => {
                _deviceUpdateSem.Wait();
                try
                {
                    // Only a device arriving while nothing is selected becomes selected. Later
                    // arrivals are only listed.
                    SelectedDevice ??= device;
                }
                finally
                {
                    _ = _deviceUpdateSem.Release();
                }

                // Added after selection, so Selected is published before Attached.
                AvailableDevices.Add(device);

                // Once available states have been updated, notify subscribers
                PubSubManager.Instance.Notify(@event);
            });
        }, args.Cts.Token);
    }

    public override void DeviceRemoved(DeviceStateChangedEventArgs args)
    {
        // Removals without a device path are ignored entirely.
        if (!string.IsNullOrEmpty(args.DevicePath))
        {
            // Remove device from available list
            AvailableDevices.Remove(d => d?.DevicePath == args.DevicePath);

            // Send selected device removed notification
            if (SelectedDevice is not null && SelectedDevice.DevicePath == args.DevicePath)
            {
                _deviceUpdateSem.Wait();
                try
                {
                    SelectedDevice = null;
                }
                finally
                {
                    _ = _deviceUpdateSem.Release();
                }
            }
        }
    }
}
