/*
 * Converts one tach log record to and from a fixed 14-byte little-endian layout: three 32-bit
 * microsecond counts (timestamp, tach time, handler time), then a motor-state byte and a
 * bill-state byte. The entry parser returns null for any buffer that is not exactly 14 bytes. The
 * array parser cuts a buffer into 14-byte slices and passes each one to the entry parser it gets
 * from the factory.
 */
using Newtonsoft.Json.Converters;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

[System.ComponentModel.DefaultValue(null)]
public class ScanTachLogEntry : IParseable
{
    public const int ExpectedSize = 14;

    public TimeSpan TimeStamp { get; set; }
    public TimeSpan TachTime { get; set; }
    public TimeSpan TachHandlerTime { get; set; }

    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public MotorState MotorState { get; set; }
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public BillState BillState { get; set; }

    public byte[] Serialize()
    {
        using var ms = new MemoryStream();
        using var writer = new BinaryWriter(ms);

        // Multiplying TotalMilliseconds by 1000 gives microseconds, and the uint cast drops the
        // fraction, so 1.2345 ms is written as 1234.
        var tachTimestampRounded = (uint)(TimeStamp.TotalMilliseconds * 1000.0);
        var tachTimeRounded = (uint)(TachTime.TotalMilliseconds * 1000.0);
        var tachHandlerTimeRounded = (uint)(TachHandlerTime.TotalMilliseconds * 1000.0);

        writer.Write(tachTimestampRounded);
        writer.Write(tachTimeRounded);
        writer.Write(tachHandlerTimeRounded);
        writer.Write((byte)MotorState);
        writer.Write((byte)BillState);
        return ms.ToArray();
    }

    /// <summary>
    /// TimeStamp is left out of this text.
    /// </summary>
    public override string ToString()
    {
        return $"tach_time={TachTime.TotalMilliseconds}ms, tach_handler_time={TachHandlerTime.TotalMilliseconds}ms, motor_state={MotorState}, bill_state={BillState}";
    }
}

public class ScanTachLogEntryParser : NullableParseableParser<ScanTachLogEntry>
{
    public override ScanTachLogEntry? Parse(byte[] data)
    {
        if (data == null || data.Length != ScanTachLogEntry.ExpectedSize)
        {
            return null;
        }

        using var ms = new MemoryStream(data);
        using var reader = new BinaryReader(ms);

        // Raw counts are microseconds, and dividing by 1000.0 turns them into milliseconds, so
        // 2500 becomes 2.5 ms before it is wrapped in a TimeSpan.
        var timeStampMs = reader.ReadUInt32() / 1000.0;
        var tachTime = reader.ReadUInt32() / 1000.0;
        var tachHandlerTime = reader.ReadUInt32() / 1000.0;
        var motorState = reader.ReadByte();
        var billState = reader.ReadByte();
        return new ScanTachLogEntry
        {
            TimeStamp = TimeSpan.FromMilliseconds(timeStampMs),
            TachTime = TimeSpan.FromMilliseconds(tachTime),
            TachHandlerTime = TimeSpan.FromMilliseconds(tachHandlerTime),
            MotorState = (MotorState)motorState,
            BillState = (BillState)billState
        };
    }
}

public class ScanTachLogEntryArrayParser : NullableParseableParser<PacketedArray<ScanTachLogEntry>>
{
    public override PacketedArray<ScanTachLogEntry>? Parse(byte[] data)
    {
        // A null buffer, or one whose length is not a multiple of 14, gives an empty array rather
        // than null.
        if (data == null || data.Length % ScanTachLogEntry.ExpectedSize != 0)
        {
            return new PacketedArray<ScanTachLogEntry>();
        }

        using var ms = new MemoryStream(data);
        using var reader = new BinaryReader(ms);

        // Integer division is exact here because of the check above, so a 4200-byte buffer yields
        // 300 entries.
        var count = data.Length / ScanTachLogEntry.ExpectedSize;
        var items = new PacketedArray<ScanTachLogEntry>();
        var parser = ParserFactory.Instance.Create<ScanTachLogEntry>();
        for (var i = 0; i < count; i++)
        {
            // Each slice is exactly the 14 bytes that the entry parser requires, and the entries
            // keep their order in the buffer.
            var buffer = reader.ReadBytes(ScanTachLogEntry.ExpectedSize);
            var entry = parser.Parse(buffer);
            items.Add(entry);
        }
        return items;
    }
}
