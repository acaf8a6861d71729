/*
 * Rebuilds a CalProfile from its 7692-byte form. The form has three little-endian 32-bit header
 * words (magic, checksum, revision), then 3840 16-bit samples, and the profile constructor splits
 * those samples into UV, red and IR blocks of 1280 each.
 */
namespace ZenvoVo.Platinum.Protocol;

public class CalProfileParser : NullableParseableParser<CalProfile>
{
    public override CalProfile Parse(byte[] data)
    {
        // Any other length, such as 7690 bytes, yields null instead of a partial profile.
        if ((data == null) || (data.Length != CalProfile.ExpectedSizeBytes))
        {
            return null;
        }

        using var ms = new MemoryStream(data);
        using var reader = new BinaryReader(ms);
        var magic = reader.ReadUInt32();
        var checksum = reader.ReadUInt32();
        var revision = reader.ReadUInt32();
        var samples = new List<ushort>(CalProfile.TotalSamples);
        for (var i = 0; i < CalProfile.TotalSamples; i++)
        {
            samples.Add(reader.ReadUInt16());
        }

        return new CalProfile(magic, checksum, revision, samples);
    }
}
