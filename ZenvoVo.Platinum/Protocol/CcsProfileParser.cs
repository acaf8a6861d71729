/*
 * Turns exactly 1024 bytes into a CcsProfile of 256 little-endian unsigned 32-bit samples; null
 * input or any other length gives null.
 */
namespace ZenvoVo.Platinum.Protocol;

public class CcsProfileParser : NullableParseableParser<CcsProfile>
{
    public override CcsProfile Parse(byte[] data)
    {
        if (data == null || data.Length != CcsProfile.ExpectedTotalSamples * sizeof(uint))
        {
            return null;
        }

        using MemoryStream stream = new MemoryStream(data);
        using BinaryReader reader = new BinaryReader(stream);
        // Capacity is preset to the sample count, so the list is sized once.
        List<uint> samples = new List<uint>(CcsProfile.ExpectedTotalSamples);
        for (int i = 0; i < CcsProfile.ExpectedTotalSamples; ++i)
        {
            samples.Add(reader.ReadUInt32());
        }

        return new CcsProfile(samples);
    }
}
