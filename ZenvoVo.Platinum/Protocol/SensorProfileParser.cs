/*
 * Rebuilds a SensorProfile from exactly 30 bytes, taking the first 15 as gains and the last 15 as
 * currents to mirror SensorProfile.Serialize. Null or any other length gives null.
 */
using System.IO;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol
{
    public class SensorProfileParser : NullableParseableParser<SensorProfile>
    {
        public override SensorProfile Parse(byte[] data)
        {
            if (data == null || data.Length != SensorProfile.ExpectedSizeBytes)
            {
                return null;
            }

            using var ms = new MemoryStream(data);
            using var reader = new BinaryReader(ms);

            var gain = reader.ReadBytes(15);
            var current = reader.ReadBytes(15);

            return new SensorProfile(gain, current);
        }
    }
}
