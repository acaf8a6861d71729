/*
 * Wraps a weak reference to a device together with an id, a cancellation source and a path, and
 * captures the serial number, readiness and firmware text once, at construction. The accessor
 * methods resolve the weak reference on every call, so they return null once the target has been
 * collected. EnableEvents attaches or detaches the private handler on the acceptor's pubsub event.
 * That handler forwards each event as an AcceptorEvent through PubSubManager only while
 * AreEventsEnabled is true. Dispose detaches the handler and disposes the device if the device is
 * still reachable.
 */
using PlatinumTools.Core.Events;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Pubsub;
using System;

namespace PlatinumTools.Models {
    public class BindableDevice : ObservableModel, IDisposable {
        private string? _serialNumber;

        private string? _firmware;

        private bool _isReady;

        /// <summary>
        /// The defaults are set first, so a target that is already gone leaves SerialNumber as
        /// "Unknown SN#", IsReady false, and Firmware built from a new Revlev. The serialNumber
        /// argument is used only when the target resolves.
        /// </summary>
        public BindableDevice(WeakReference<IPlatinumAcceptor> deviceRef, System.Threading.CancellationTokenSource cancellationTokenSource, string serialNumber,  string devicePath) {
            Id = Guid.NewGuid();
            Cts = cancellationTokenSource;
            Device = deviceRef;
            SerialNumber = "Unknown SN#";
            DevicePath = devicePath;
            Revlev revlev = new();
            IsReady = false;
            if (deviceRef.TryGetTarget(out IPlatinumAcceptor device)) {
                SerialNumber = serialNumber;
                IsReady = device.IsDeviceReady;
                // Falls back to the default Revlev when the device reports no revision, so the
                // ToString call below always has an object.
                revlev = device.FirmwareRevision ?? revlev;
            }
            Firmware = revlev.ToString();
        }

        public Guid Id { get; }

        public WeakReference<IPlatinumAcceptor> Device { get; }

        public System.Threading.CancellationTokenSource Cts { get; }

        public string DevicePath { get; }

        public string? SerialNumber {
            get => this._serialNumber;
            private set => this.SetProperty(ref this._serialNumber, value);
        }

        public string? Firmware {
            get => this._firmware;
            private set => this.SetProperty(ref this._firmware, value);
        }

        public bool IsReady {
            get => this._isReady;
            private set => this.SetProperty(ref this._isReady, value);
        }

        public bool AreEventsEnabled { get; set; }

        public PlatinumAcceptor? GetPlatinumAcceptor() {
            PlatinumAcceptor? device = null;
            if (this.Device.TryGetTarget(out IPlatinumAcceptor d)) {
                device = d as PlatinumAcceptor;
            }
            return device;
        }

        public PlatinumBootloader? GetPlatinumBootloader() {
            PlatinumBootloader? device = null;
            if (this.Device.TryGetTarget(out IPlatinumAcceptor d)) {
                device = d as PlatinumBootloader;
            }
            return device;
        }

        /// <summary>
        /// Returns the target if it is a PlatinumAcceptor, otherwise if it is a PlatinumBootloader.
        /// Any other implementation, or a collected target, gives null.
        /// </summary>
        public IPlatinumAcceptor? GetDevice() => this.GetPlatinumAcceptor() as IPlatinumAcceptor ?? this.GetPlatinumBootloader() as IPlatinumAcceptor;

        public void EnableEvents(bool enable) {
            if (this.Device.TryGetTarget(out IPlatinumAcceptor device) && device is PlatinumAcceptor acceptor) {
                if (enable) {
                    acceptor.OnPubsubEvent += this.DeviceOnPubsubEvent;
                }
                else {
                    acceptor.OnPubsubEvent -= this.DeviceOnPubsubEvent;
                }
            }

            // The flag is set even when no handler could be attached because the target is gone or
            // is not a PlatinumAcceptor.
            this.AreEventsEnabled = enable;
        }

        private void DeviceOnPubsubEvent(object? sender, BaseEvent e) {
            // The flag check drops events that arrive while forwarding is switched off.
            if (this.AreEventsEnabled) {
                PubSubManager.Instance.Notify<AcceptorEvent>(new AcceptorEvent(e));
            }
        }

        public override string? ToString() => this.Firmware ?? "";

        /// <summary>
        /// Detaches the handler before disposing the device. Cts is not cancelled or disposed here.
        /// </summary>
        public void Dispose() {
            if (this.Device.TryGetTarget(out IPlatinumAcceptor device)) {
                if (device is PlatinumAcceptor acceptor) {
                    acceptor.OnPubsubEvent -= this.DeviceOnPubsubEvent;
                }

                device.Dispose();
            }
        }
    }
}
