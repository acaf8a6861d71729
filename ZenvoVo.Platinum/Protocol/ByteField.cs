/*
 * Describes the byte layout of a telemetry record as a list of named, sized fields, and turns each
 * field's raw bytes into a typed value. GetDefinition builds the list from ByteField subtypes,
 * each of which fixes its byte Size and carries the Revlev passed to it. Each subtype's Parse or
 * ParseMany first rejects input whose length differs from Size. It then decodes the bytes with
 * BinaryReader, which reads multi-byte integers little-endian.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZenvoVo.Platinum.Protocol;

/// <summary>
/// Base record for one field. Size is the exact byte count that field's parser demands, and record
/// equality compares Name, Size and Version.
/// </summary>
public record class ByteField(string Name, uint Size, Revlev Version = null)
{
    /// <summary>
    /// Builds a new list on every call, so a caller can change the list it gets without affecting
    /// others. The first three entries pass no Revlev, so their Version is null. Most later entries
    /// are tagged 0.121.0, and the last few are tagged 0.122.15 or 0.122.17.
    /// </summary>
    public static IList<ByteField> GetDefinition() => new List<ByteField>
    {
        new Uint32Field("Revision"),
        new Uint32Field("Size"),
        new Uint32Field("CRC32"),

        new StatsField("PunchTimeStatsMs", Revlev.From("0.121.0")),
        new Uint32Field("PunchFailureTotal", Revlev.From("0.121.0")),

        new Uint32Field("CashboxRemovedCount", Revlev.From("0.121.0")),
        new Uint32Field("CashboxBillsSinceRemovedCount", Revlev.From("0.121.0")),
        new Uint32Field("CashboxBillsSincePowerUpCount", Revlev.From("0.121.0")),
        new Uint32Field("CashboxEstTimesEmptiedCount", Revlev.From("0.121.0")),

        new Uint32Field("TotalValueStackedSum", Revlev.From("0.121.0")),

        new StatsField("JamTimeStatsSec", Revlev.From("0.121.0")),
        new Uint32Field("JamCouldNotLeaveLeverCount", Revlev.From("0.121.0")),
        new Uint32Field("JamMotorStallCount", Revlev.From("0.121.0")),

        new Uint32Field("BarcodeDetectedCount", Revlev.From("0.121.0")),
        new Uint32Field("BarcodeStackedCount", Revlev.From("0.121.0")),
        new Uint32Field("HostCreditsIssuedCount", Revlev.From("0.121.0")),

        new StatsField("HostDisabledTimeStatsSec", Revlev.From("0.121.0")),
        new StatsField("HostMdbPollRateStatsMs", Revlev.From("0.121.0")),
        new Uint32Field("HostMdbLastApiLevel", Revlev.From("0.121.0")),
        new StatsField("HostRs232PollRateStatsMs", Revlev.From("0.121.0")),

        new Uint32Field("HusbThumbDriveCount", Revlev.From("0.121.0")),
        new Uint32Field("HusbThumbUpdateCount", Revlev.From("0.121.0")),
        new Uint32Field("HusbErrorCount", Revlev.From("0.121.0")),
        new Uint32Field("DusbEnumerationCount", Revlev.From("0.121.0")),

        new Uint32Field("ValValidationsExecCount", Revlev.From("0.121.0")),
        new StatsField("ValValidationTimeStatsMs", Revlev.From("0.121.0")),
        new Uint32Field("ValCounterfeitsRejectedCount", Revlev.From("0.121.0")),

        new Uint32Field("FlashUpdateCount", Revlev.From("0.121.0")),

        new Uint64Field("ScanTotalTachsMovedCount", Revlev.From("0.121.0")),
        new Uint32Field("ScanTotalCheatsDetectedCount", Revlev.From("0.121.0")),
        new Uint32Field("Reserved1", Revlev.From("0.121.0")),
        new Uint32Field("ScanTotalTachFreeTimeOverruns", Revlev.From("0.121.0")),
        new Uint32Field("ScanTotalTachHandlerOverruns", Revlev.From("0.121.0")),
        new StatsField("ScanTachHandlerTimeStatsUs", Revlev.From("0.121.0")),
        new StatsField("ScanTachFreeTimeStatsUs", Revlev.From("0.121.0")),
        new StatsField("ScanScanTimeStatsUs", Revlev.From("0.121.0")),
        new StatsField("ScanRejectTimeStatsUs", Revlev.From("0.121.0")),

        new StatsField("ErrCriticalTimeStatsSec", Revlev.From("0.121.0")),
        new StatsField("ErrMajorTimeStatsSec", Revlev.From("0.121.0")),
        new StatsField("ErrMinorTimeStatsSec", Revlev.From("0.121.0")),
        new StatsField("ErrLowTimeStatsSec", Revlev.From("0.121.0")),

        new Uint32Field("TelTotalReadCount", Revlev.From("0.121.0")),
        new Uint32Field("ConfigReconfigCount", Revlev.From("0.121.0")),
        new Uint32Field("MechLpRemovedWhilePoweredCount", Revlev.From("0.121.0")),
        new Uint32Field("MiscPowerUpCount", Revlev.From("0.121.0")),
        new Uint32Field("MiscDiagPushCount", Revlev.From("0.121.0")),
        new Uint32Field("CalCalibrationCount", Revlev.From("0.121.0")),
        new Uint32Field("CalCalibrationSuccessCount", Revlev.From("0.121.0")),
        new Uint32Field("CalCalibrationErrorCount", Revlev.From("0.121.0")),

        new Uint32Field("CashboxFullCount", Revlev.From("0.121.0")),
        new Uint32Field("JamSetJammedCount", Revlev.From("0.121.0")),
        new Uint32Field("AdcLockupCount", Revlev.From("0.121.0")),
        new Uint32Field("OasRejectCount", Revlev.From("0.121.0")),
        new Uint32Field("CheatedLockupCount", Revlev.From("0.121.0")),
        new Uint32Field("BrownoutCount", Revlev.From("0.121.0")),

        new Uint32Field("TotalBillsStacked", Revlev.From("0.121.0")),
        new Uint32Field("TotalBillsRejected", Revlev.From("0.121.0")),
        
        new Uint32Field("BillRejValError", Revlev.From("0.121.0")),
        new Uint32Field("BillRejBadFeedCount", Revlev.From("0.121.0")),
        new Uint32Field("BillRejLengthCheckCount", Revlev.From("0.121.0")),
        new Uint32Field("BillRejErrorLimitCount", Revlev.From("0.121.0")),
        new Uint32Field("BillRejEnDisCount", Revlev.From("0.121.0")),
        new Uint32Field("BillRejRejectorCount", Revlev.From("0.121.0")),
        new Uint32Field("BillRejHostCount", Revlev.From("0.121.0")),

        new AcceptanceDataField("AcceptanceData", Revlev.From("0.121.0"), 72),

        new BoolField("MsdHasUpdate", Revlev.From("0.121.0")),
        new Uint32Field("OasCalFailCount", Revlev.From("0.121.0")),
        new StatsField("OasSignalNormalCount", Revlev.From("0.121.0")),
        new StatsField("OasSignalCheated", Revlev.From("0.121.0")),
        new StringField("UnitSN", 9, Revlev.From("0.121.0")),
        new Uint32Field("JamJogFailedCount", Revlev.From("0.122.15")),
        new Uint32Field("Rs232RetransmissionCount", Revlev.From("0.122.17")),
        new Uint32Field("MarsRetransmissionCount", Revlev.From("0.122.17")),
        new Uint32Field("MdbRetransmissionCount", Revlev.From("0.122.17")),
        new Uint32Field("Rs232ChecksumFailureCount", Revlev.From("0.122.17")),
        new Uint32Field("MdbChecksumFailureCount", Revlev.From("0.122.17")),
        new LifetimeAcceptanceDataField("LifeAcceptanceData", Revlev.From("0.122.17"), 24)
    };
}

/// <summary>
/// Version is optional only here, which lets the Revision, Size and CRC32 entries leave it out.
/// </summary>
public record class Uint32Field(string Name, Revlev Version = null)
    : ByteField(Name, 4, Version)
{
    /// <summary>
    /// For example, the bytes 01 00 00 00 decode to 1 because BinaryReader reads little-endian.
    /// </summary>
    public uint Parse(byte[] data)
    {
        // The same exact-length check opens every parser, so a short or long slice throws instead
        // of reading stray bytes. A null array is reported as having 0 bytes.
        if (data == null || data.Length != Size)
            throw new ArgumentException($"Expected {Size} bytes, got {data?.Length ?? 0}");

        // The using declarations dispose the reader and the stream when the method returns.
        using var ms = new MemoryStream(data);
        using var br = new BinaryReader(ms);

        return br.ReadUInt32();
    }
}

public record class Uint64Field(string Name, Revlev Version) : ByteField(Name, 8, Version)
{
    /// <summary>
    /// Reads all eight bytes as one little-endian unsigned 64-bit value.
    /// </summary>
    public ulong Parse(byte[] data)
    {
        if (data == null || data.Length != Size)
            throw new ArgumentException($"Expected {Size} bytes, got {data?.Length ?? 0}");

        using var ms = new MemoryStream(data);
        using var br = new BinaryReader(ms);

        return br.ReadUInt64();
    }
}

public record class BoolField(string Name, Revlev Version) : ByteField(Name, 1, Version)
{
    public bool Parse(byte[] data)
    {
        if (data == null || data.Length != Size)
            throw new ArgumentException($"Expected {Size} bytes, got {data?.Length ?? 0}");

        using var ms = new MemoryStream(data);
        using var br = new BinaryReader(ms);

        // ReadBoolean treats any nonzero byte as true, so 0x02 also yields true.
        return br.ReadBoolean();
    }
}

/// <summary>
/// Sixteen bytes hold four consecutive 32-bit values.
/// </summary>
public record class StatsField(string Name, Revlev Version) : ByteField(Name, 16, Version)
{
    public TelemetryStats Parse(byte[] data)
    {
        if (data == null || data.Length != Size)
            throw new ArgumentException($"Expected {Size} bytes, got {data?.Length ?? 0}");

        using var ms = new MemoryStream(data);
        using var br = new BinaryReader(ms);

        // C# evaluates arguments left to right, so bytes 0–3 fill the first constructor parameter,
        // 4–7 the second, 8–11 the third and 12–15 the fourth.
        return new TelemetryStats(br.ReadUInt32(), br.ReadUInt32(), br.ReadUInt32(), br.ReadUInt32());
    }
}

/// <summary>
/// The Length argument becomes the base Size, so this field's width is set per entry; UnitSN uses 9
/// bytes.
/// </summary>
public record class StringField(string Name, uint Length, Revlev Version) : ByteField(Name, Length, Version)
{
    public string Parse(byte[] data)
    {
        if (data == null || data.Length != Size)
            throw new ArgumentException($"Expected {Size} bytes, got {data?.Length ?? 0}");

        // Each byte becomes one character, with no trimming, so trailing zero bytes stay in the
        // string as '\0'. Bytes above 127 decode as '?'.
        return System.Text.Encoding.ASCII.GetString(data);
    }
}

/// <summary>
/// Size is Count times 12. For example, Count 72 gives 864 bytes. A negative Count wraps under the
/// cast to a value larger than any array length, so every input is rejected.
/// </summary>
public record class AcceptanceDataField(string Name, Revlev Version, int Count) : ByteField(Name, (uint)(Count * 12), Version)
{
    /// <summary>
    /// Stores the constructor argument so ParseMany knows how many 12-byte records to cut.
    /// </summary>
    public int Count { get; init; } = Count;

    /// <summary>
    /// Returns exactly Count entries in input order. Count 0 needs an empty array and yields an
    /// empty list.
    /// </summary>
    public IList<TelemetryAcceptanceData> ParseMany(byte[] data)
    {
        if (data == null || data.Length != Size)
            throw new ArgumentException($"Expected {Size} bytes, got {data?.Length ?? 0}");

        var result = new List<TelemetryAcceptanceData>();
        for (int i = 0; i < Count; i++)
        {
            // Record i covers bytes i*12 through i*12+11. For example, i = 2 takes bytes 24 to 35.
            var item = data.Skip(i * 12).Take(12).ToArray();
            result.Add(ParseOne(item));
        }

        return result;
    }

    /// <summary>
    /// Decodes one 12-byte record as three little-endian 32-bit values, passed to the constructor
    /// in byte order.
    /// </summary>
    private static TelemetryAcceptanceData ParseOne(byte[] data)
    {
        // This check cannot fail when called from ParseMany, because every slice is 12 bytes after
        // the full-length check there.
        if (data == null || data.Length != 12)
            throw new ArgumentException($"Expected 8 bytes, got {data?.Length ?? 0}");

        using var ms = new MemoryStream(data);
        using var br = new BinaryReader(ms);

        return new TelemetryAcceptanceData(br.ReadUInt32(), br.ReadUInt32(), br.ReadUInt32());
    }
}
