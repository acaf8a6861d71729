/*
 * Models publish/subscribe events from the device as a 16-bit publisher id, a 16-bit event id and
 * an optional payload. BaseEventParser reads the 4-byte header and any trailing bytes, then hands
 * them to BaseEvent.New. New picks a subclass by publisher id. Only SensorMon and SysLog keep the
 * payload; the other subclasses drop it. The event constants group by their high byte, which
 * GetPublisher extracts to link an event to its publisher.
 */
using System.Reflection;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Pubsub;

public class BaseEvent : IParseable
{
    /// <summary>
    /// Kept private; GetData returns a copy, so callers cannot change the stored bytes.
    /// </summary>
    private readonly byte[]? _payload;

    protected BaseEvent(Publishers publisher, ushort eventId, byte[]? payload = null)
    {
        Publisher = publisher;
        PubId = (ushort)publisher;
        EventId = eventId;
        _payload = payload;
    }

    public Publishers Publisher { get; }
    public ushort PubId { get; }
    public ushort EventId { get; }
    /// <summary>
    /// An empty array counts as no payload, the same as null.
    /// </summary>
    public bool HasPayload => _payload != null && _payload.Length > 0;

    public byte[]? GetData() => _payload == null ? null : (byte[])_payload.Clone();

    /// <summary>
    /// True only for values that are declared members of Publishers.
    /// </summary>
    public static bool IsValidPublisher(ushort pubId)
    {
        return Enum.IsDefined(typeof(Publishers), pubId);
    }

    public static bool IsValidEvent(ushort pubId, ushort eventId)
    {
        // The event's high byte must equal the publisher id; for example, 0x0902 masks to 0x0900.
        return IsValidPublisher(pubId) && (ushort)GetPublisher(eventId) == pubId;
    }

    /// <summary>
    /// Keeps the high byte in place and clears the low byte.
    /// </summary>
    public static ushort GetPublisher(ushort eventId) => (ushort)((eventId & 0xFF00));

    /// <summary>
    /// Only the publisher id is checked here; the event id is stored without an IsValidEvent check.
    /// A publisher outside the switch also yields null.
    /// </summary>
    public static BaseEvent? New(ushort pubId, ushort eventId, byte[]? payload)
    {
        if (!IsValidPublisher(pubId))
        {
            return null;
        }

        return (Publishers)pubId switch
        {
            Publishers.Intf => new Intf(eventId),
            Publishers.Scan => new Scan(eventId),
            Publishers.Val => new Val(eventId),
            Publishers.Acc => new Acc(eventId),
            Publishers.Cal => new Cal(eventId),
            Publishers.SensorMon => new SensorMon(eventId, payload!),
            Publishers.SysLog => new SysLog(eventId, payload!),
            _ => null
        };
    }

    /// <summary>
    /// Writes PubId and then EventId as 2-byte little-endian values, 4 bytes in all. The payload is
    /// not included, so parsing this output gives an event with no payload.
    /// </summary>
    public byte[] Serialize()
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        writer.Write(PubId);
        writer.Write(EventId);
        return stream.ToArray();
    }

    public override string ToString() => $"Pub: 0x{PubId:X4}, Event: 0x{EventId:X4}";
}

internal class BaseEventParser : NullableParseableParser<BaseEvent>
{
    public override BaseEvent? Parse(byte[]? data)
    {
        // Needs at least the 4-byte header (publisher id, then event id); any bytes after it are
        // the payload.
        if (data == null || data.Length < 4)
        {
            return null;
        }

        using var stream = new MemoryStream(data);
        using var reader = new BinaryReader(stream);
        // Both ids are read little-endian, which matches the order Serialize writes them in.
        var pubId = reader.ReadUInt16();
        var eventId = reader.ReadUInt16();
        // Whatever follows the 4-byte header becomes the payload.
        var length = (int)(reader.BaseStream.Length - reader.BaseStream.Position);
        // With no trailing bytes the payload is an empty array, not null, so SensorMon and SysLog
        // get a non-null array for which HasPayload is false.
        var payload = Array.Empty<byte>();
        if (length > 0)
        {
            payload = reader.ReadBytes(length);
        }
        return BaseEvent.New(pubId, eventId, payload);
    }
}

/// <summary>
/// Interface events; every constant has high byte 0x08.
/// </summary>
public class Intf : BaseEvent
{
    public const ushort Scan = 0x0802;
    public const ushort Escrow = 0x0803;
    public const ushort Stack = 0x0805;
    public const ushort Validate = 0x0806;
    public const ushort CreditComplete = 0x0808;

    public Intf(ushort eventId) : base(Publishers.Intf, eventId)
    {
    }
}

/// <summary>
/// Scanner state events; every constant has high byte 0x09.
/// </summary>
public class Scan : BaseEvent
{
    public const ushort Idle = 0x0901;
    public const ushort Inserted = 0x0902;
    public const ushort Removed = 0x0903;
    public const ushort Rejecting = 0x0904;
    public const ushort Rejected = 0x0905;
    public const ushort Scanning = 0x0906;
    public const ushort ScanComplete = 0x0907;
    public const ushort Escrowing = 0x0908;
    public const ushort IsEscrow = 0x0909;
    public const ushort Cheated = 0x090A;
    public const ushort Stacking = 0x090B;
    public const ushort Stacked = 0x090C;
    public const ushort Jammed = 0x090D;
    public const ushort Steal = 0x090E;
    public const ushort DataReady = 0x0923;
    public const ushort CashboxRemoved = 0x0924;
    public const ushort CashboxInstalled = 0x0925;
    public const ushort DataCollectionReady = 0x0929;
    public const ushort ResourcesReady = 0x092A;

    public Scan(ushort eventId) : base(Publishers.Scan, eventId)
    {
    }
}

/// <summary>
/// Validation result events with high byte 0x0A.
/// </summary>
public class Val : BaseEvent
{
    public const ushort IsValid = 0x0A00;
    public const ushort IsInvalid = 0x0A01;

    public Val(ushort eventId) : base(Publishers.Val, eventId)
    {
    }
}

/// <summary>
/// Button events with high byte 0x07.
/// </summary>
public class Acc : BaseEvent
{
    public const ushort ButtonPressed = 0x0700;
    public const ushort ButtonUnpressed = 0x0701;
    public const ushort ButtonHeld = 0x0702;

    public Acc(ushort eventId) : base(Publishers.Acc, eventId)
    {
    }
}

/// <summary>
/// Calibration events with high byte 0x11.
/// </summary>
public class Cal : BaseEvent
{
    public const ushort CalibrationStarted = 0x1100;
    public const ushort AwaitingCashboxRemoval = 0x1101;
    public const ushort AwaitingCashboxInstall = 0x1102;
    public const ushort AwaitingCalPaperInsertion = 0x1103;
    public const ushort CalPaperInserted = 0x1104;
    public const ushort CalPaperRemoved = 0x1105;
    public const ushort CashboxRemovalDetected = 0x1106;
    public const ushort CashboxInstallDetected = 0x1107;
    public const ushort CalibrationCompleted = 0x1108;
    public const ushort CalibrationSaveCompleted = 0x1109;
    public const ushort CalibrationSaveFailed = 0x110A;
    public const ushort AwaitingCalPaperRemoval = 0x110B;
    public const ushort CalProfileDataReady = 0x110C;

    public Cal(ushort eventId) : base(Publishers.Cal, eventId)
    {
    }
}

/// <summary>
/// A sensor monitor sample; the payload holds the readings.
/// </summary>
public class SensorMon : BaseEvent
{
    public SensorMon(ushort eventId, byte[] payload) : base(Publishers.SensorMon, eventId, payload)
    {
    }
}

/// <summary>
/// A system log event; the payload holds its data.
/// </summary>
public class SysLog : BaseEvent
{
    public SysLog(ushort eventId, byte[] payload) : base(Publishers.SysLog, eventId, payload)
    {
    }
}
