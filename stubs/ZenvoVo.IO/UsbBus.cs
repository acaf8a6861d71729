// Stand-in for the USB bus behind the maker's bulk transport: the interfaces that are plugged in,
// each a pair of byte streams between the host and a simulated device. The simulated acceptor
// (SimulatedAcceptor.cs) is plugged in from the start.
using ZenvoVo.IO.Bulk;

namespace ZenvoVo.IO;

/// <summary>
/// One USB bulk interface of a simulated device. What the host writes goes to
/// <see cref="HostWrote"/>; what the device sends waits in a stream until the host reads it.
/// </summary>
internal class UsbInterface(int index, int interfaceNo, string deviceName, string productName, string serialNumber)
{
    private readonly Queue<byte> _toHost = new();
    private UsbBulkDevice _owner;

    public int Index { get; } = index;
    public int InterfaceNo { get; } = interfaceNo;
    public string DeviceName { get; } = deviceName;
    public string ProductName { get; } = productName;
    public string SerialNumber { get; } = serialNumber;
    public int Vid { get; init; } = 0x16D0;
    public int Pid { get; init; } = 0x0E9B;

    /// <summary>The device side: receives every buffer the host writes.</summary>
    public Action<byte[]> HostWrote { get; set; }

    public event EventHandler Removed;

    /// <summary>True once the host has read everything the device sent.</summary>
    public bool Drained
    {
        get { lock (_toHost) return _toHost.Count == 0; }
    }

    public bool TryOpen(UsbBulkDevice device)
    {
        lock (_toHost)
        {
            if (_owner != null) return false;
            _owner = device;
            _toHost.Clear();
            return true;
        }
    }

    public bool IsOpenedBy(UsbBulkDevice device)
    {
        lock (_toHost)
            return _owner == device;
    }

    public void Close(UsbBulkDevice device)
    {
        lock (_toHost)
            if (_owner == device)
                _owner = null;
    }

    public int Write(byte[] data)
    {
        HostWrote?.Invoke(data);
        return data.Length;
    }

    /// <summary>The device sends these bytes to the host.</summary>
    public void Send(byte[] data)
    {
        lock (_toHost)
        {
            foreach (var b in data) _toHost.Enqueue(b);
            Monitor.PulseAll(_toHost);
        }
    }

    /// <summary>
    /// Waits until <paramref name="count"/> bytes are there or the timeout passes, then takes at
    /// most <paramref name="count"/>.
    /// </summary>
    public int Read(byte[] buffer, int count, TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        lock (_toHost)
        {
            while (_toHost.Count < count && _owner != null)
            {
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !Monitor.Wait(_toHost, left)) break;
            }
            var read = Math.Min(count, _toHost.Count);
            for (var i = 0; i < read; i++) buffer[i] = _toHost.Dequeue();
            return read;
        }
    }

    public void Remove()
    {
        lock (_toHost)
        {
            _owner = null;
            Monitor.PulseAll(_toHost);
        }
        Removed?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// The interfaces present on the simulated bus.
/// </summary>
internal static class UsbBus
{
    private static readonly List<UsbInterface> Present = [];
    private static int _nextIndex;

    // The acceptor was plugged in before the program ran, so it is present without an arrival.
    static UsbBus() => Present.AddRange(new SimulatedAcceptor().Boot());

    /// <summary>Each interface that arrives gets a new index, as on a real bus.</summary>
    public static int NextIndex() => Interlocked.Increment(ref _nextIndex) - 1;

    public static IReadOnlyList<UsbInterface> Interfaces
    {
        get { lock (Present) return Present.ToList(); }
    }

    public static void Plug(params UsbInterface[] interfaces)
    {
        lock (Present) Present.AddRange(interfaces);
        foreach (var usbInterface in interfaces) UsbBulkManager.Notify(UsbBulkDeviceEvent.Arrived, usbInterface.Index);
    }

    /// <summary>
    /// The removal is announced first, then each open handle learns that its interface is gone.
    /// </summary>
    public static void Unplug(params UsbInterface[] interfaces)
    {
        lock (Present) Present.RemoveAll(interfaces.Contains);
        foreach (var usbInterface in interfaces) UsbBulkManager.Notify(UsbBulkDeviceEvent.Removed, usbInterface.Index);
        foreach (var usbInterface in interfaces) usbInterface.Remove();
    }
}
