namespace PlatinumTools.Core.Events;

/// <summary>
/// A device arrived, left, was chosen or changed; dropped by the hub while a flash update runs.
/// </summary>
public class DeviceNotificationEvent : EventData
{
    public DeviceNotificationEvent(DeviceEventType eventType, string serialNumber, string devicePath)
    {
        EventType = eventType;
        SerialNumber = serialNumber;
        DevicePath = devicePath;
    }

    public DeviceEventType EventType { get; }

    public string SerialNumber { get; }

    public string DevicePath { get; }
}
