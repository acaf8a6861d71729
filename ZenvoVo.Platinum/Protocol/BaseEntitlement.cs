using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

/// <summary>
/// The fixed part of an entitlement, 12 bytes: type, unique usage counter and usages left, each
/// i32 little-endian.
/// </summary>
public class BaseEntitlement : IParseable
{
    public BaseEntitlement(EntitlementTypes type, int uniqueUsageCounter, int usagesLeft)
    {
        Type = (byte)type;
        UniqueUsageCounter = uniqueUsageCounter;
        UsagesLeft = usagesLeft;
    }

    public BaseEntitlement(byte[] data)
    {
        Type = (byte)BitConverter.ToInt32(data, 0);
        UniqueUsageCounter = BitConverter.ToInt32(data, 4);
        UsagesLeft = BitConverter.ToInt32(data, 8);
    }

    public byte Type { get; set; }
    public int UniqueUsageCounter { get; set; }
    public int UsagesLeft { get; set; }

    public byte[] Serialize() => ((int)Type).ToBytesLe().Concat(UniqueUsageCounter.ToBytesLe()).Concat(UsagesLeft.ToBytesLe());

    public override string ToString() => $"Type: {Type}, UniqueUsageCounter: {UniqueUsageCounter}, UsagesLeft: {UsagesLeft}";
}

/// <summary>
/// Settings of a full calibration (payload of the calibration start): one byte, 1 when the result
/// is to be saved.
/// </summary>
public class CalibrationConfig : IParseable
{
    public bool DoSave { get; set; }

    public byte[] Serialize() => [(byte)(DoSave ? 1 : 0)];

    public override string ToString() => $"{nameof(DoSave)}={DoSave}";
}

/// <summary>
/// <see cref="ErrorReport.Value"/>s that are warnings, not faults.
/// </summary>
public enum WarningCode : ushort
{
    /// <summary>The lock module (0x1200) reports that the lock changed state.</summary>
    LockChanged = 0x1201
}
