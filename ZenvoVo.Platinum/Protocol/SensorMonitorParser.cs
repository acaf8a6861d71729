/*
 * Decodes an 8-byte sensor monitor record into a SensorMonitor. The layout is one byte each for
 * the enabled flag, target sensor, index and samples in average, then a little-endian 4-byte
 * sample rate; null or any other length gives null.
 */
using System.IO;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

public class SensorMonitorParser : NullableParseableParser<SensorMonitor>
{
    public override SensorMonitor Parse(byte[] data)
    {
        if (data == null || data.Length != 8)
        {
            return null;
        }

        using var ms = new MemoryStream(data);
        using var reader = new BinaryReader(ms);

        // Only a byte of exactly 1 counts as enabled, so 2 or 255 read as disabled.
        var enabled = reader.ReadByte() == 1;
        var target = (SensorMonitor.Target)reader.ReadByte();
        var index = reader.ReadByte();
        var samplesInAverage = reader.ReadByte();
        var sampleRateMs = reader.ReadInt32();

        return new SensorMonitor
        {
            Enabled = enabled,
            TargetSensor = target,
            TargetIndex = index,
            SamplesInAverage = samplesInAverage,
            SampleRateMs = sampleRateMs
        };
    }
}
