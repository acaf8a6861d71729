/*
 * Holds a sensor-monitor setting and packs it into an 8-byte little-endian record: enable flag,
 * target sensor, target index and sample count as single bytes, then the 32-bit sample rate in
 * milliseconds.
 */
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

public class SensorMonitor : IParseable
{
    public enum Target
    {
        Oas,
        Lever,
        Start,
        Val,
        Mcu,
        Punch,
        CashBox
    }

    public bool Enabled { get; set; }

    public Target TargetSensor { get; set; }
    public byte TargetIndex { get; set; }
    public byte SamplesInAverage { get; set; }
    public int SampleRateMs { get; set; }

    public byte[] Serialize()
    {
        using var ms = new MemoryStream();
        using var writer = new BinaryWriter(ms);

        // The flag is written as 0x01 or 0x00, and the target is written as its enum ordinal, so
        // Val goes out as 3.
        writer.Write((byte)(Enabled ? 0x01 : 0x00));
        writer.Write((byte)TargetSensor);
        writer.Write(TargetIndex);
        writer.Write(SamplesInAverage);
        writer.Write(SampleRateMs);

        return ms.ToArray();
    }

    public override string ToString()
    {
        return
            $"enabled={Enabled}," +
            $"target={TargetSensor}," +
            $"target_index={TargetIndex}," +
            $"samples_in_avg={SamplesInAverage}," +
            $"sample_rate_ms={SampleRateMs}";
    }
}
