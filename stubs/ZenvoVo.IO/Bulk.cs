// Stand-in for the maker's USB bulk transport library (ZenvoVo.IO.Bulk): only the members the
// Platinum library calls. The USB bus behind it is simulated in this folder.
using ZenvoVo.Core;

namespace ZenvoVo.IO.Bulk;

public enum UsbBulkMode
{
    ManualSync
}

public enum UsbBulkDeviceEvent
{
    Arrived,
    Removed
}

public class UsbBulkDeviceEventArgs(UsbBulkDeviceEvent eventOccurred, int deviceIndex) : EventArgs
{
    public UsbBulkDeviceEvent EventOccurred { get; } = eventOccurred;
    public int DeviceIndex { get; } = deviceIndex;
}

public interface IUsbBulkDevice
{
    int DeviceId { get; }
    int InterfaceNo { get; }
    bool IsOpen { get; }
    string SerialNumber { get; }
    /// <summary>milliseconds</summary>
    int ReadTimeout { get; set; }
    /// <summary>milliseconds</summary>
    int WriteTimeout { get; set; }
    event EventHandler OnRemove;
    int Write(byte[] data);
    int WriteTimed(byte[] data, int length, TimeSpan timeout);
    int Read(byte[] buffer);
    void Close();
}

/// <summary>
/// One open USB bulk interface, addressed by the index the manager reports.
/// </summary>
public class UsbBulkDevice : IUsbBulkDevice, IDisposable
{
    private readonly UsbInterface _interface;

    /// <exception cref="PTIException">no interface has this index, or it is already open</exception>
    public UsbBulkDevice(int deviceIndex)
    {
        _interface = UsbBulkManager.Instance.Open(deviceIndex, this);
        _interface.Removed += (_, _) => OnRemove?.Invoke(this, EventArgs.Empty);
    }

    public string DeviceName => _interface.DeviceName;
    public string ProductName => _interface.ProductName;
    public int DeviceId => _interface.Index;
    public int InterfaceNo => _interface.InterfaceNo;
    public string SerialNumber => _interface.SerialNumber;
    public bool IsOpen => _interface.IsOpenedBy(this);
    public UsbBulkMode ReadMode { get; set; }
    public int ReadTimeout { get; set; } = 1000;
    public int WriteTimeout { get; set; } = 1000;

    public event EventHandler OnRemove;

    public int Write(byte[] data) => WriteTimed(data, data.Length, TimeSpan.FromMilliseconds(WriteTimeout));

    public int WriteTimed(byte[] data, int length, TimeSpan timeout)
        => IsOpen ? _interface.Write(data.AsSpan(0, length).ToArray()) : 0;

    public int Read(byte[] buffer) => ReadTimed(buffer, buffer.Length, TimeSpan.FromMilliseconds(ReadTimeout));

    /// <summary>
    /// Waits up to <paramref name="timeout"/> until <paramref name="count"/> bytes have arrived and
    /// returns how many were read.
    /// </summary>
    protected int ReadTimed(byte[] buffer, int count, TimeSpan timeout)
        => IsOpen ? _interface.Read(buffer, count, timeout) : 0;

    public void Close() => _interface.Close(this);

    public void Dispose() => Close();
}

/// <summary>
/// Finds the allowed USB interfaces and reports their arrival and removal.
/// </summary>
public class UsbBulkManager
{
    private readonly HashSet<(int Vid, int Pid)> _allowed = [];

    private static EventHandler<UsbBulkDeviceEventArgs> _notification;

    public static UsbBulkManager Instance { get; } = new();

    /// <summary>
    /// Arrival and removal of interfaces. As the Windows driver does, a new listener there is told
    /// of the allowed interfaces already present, just after it subscribed; elsewhere the present
    /// ones are found with <see cref="GetAvailableDeviceList"/>.
    /// </summary>
    public static event EventHandler<UsbBulkDeviceEventArgs> OnDeviceNotification
    {
        add
        {
            _notification += value;
            if (OperatingSystem.IsWindows())
                _ = Task.Delay(50).ContinueWith(_ =>
                {
                    foreach (var index in Instance.GetAvailableDeviceList())
                        value(Instance, new UsbBulkDeviceEventArgs(UsbBulkDeviceEvent.Arrived, index));
                });
        }
        remove => _notification -= value;
    }

    public void AddAllowedDeviceItem(int vid, int pid)
    {
        lock (_allowed)
            _allowed.Add((vid, pid));
    }

    /// <summary>
    /// Indexes of the allowed interfaces present now.
    /// </summary>
    public IEnumerable<int> GetAvailableDeviceList()
    {
        lock (_allowed)
            return UsbBus.Interfaces.Where(i => _allowed.Contains((i.Vid, i.Pid))).Select(i => i.Index).ToList();
    }

    internal UsbInterface Open(int index, UsbBulkDevice device)
    {
        var usbInterface = UsbBus.Interfaces.FirstOrDefault(i => i.Index == index)
                           ?? throw new PTIException($"No USB interface at index {index}");
        return usbInterface.TryOpen(device) ? usbInterface : throw new PTIException($"USB interface {index} is already open");
    }

    internal static void Notify(UsbBulkDeviceEvent occurred, int index)
        => _notification?.Invoke(Instance, new UsbBulkDeviceEventArgs(occurred, index));
}
