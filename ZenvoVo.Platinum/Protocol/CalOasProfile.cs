using System.Collections.ObjectModel;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

public class CalOasProfile : IParseable
{
    /// <summary>
    /// 256 samples at two bytes each make the 512-byte payload that the parser requires.
    /// </summary>
    public const int ExpectedTotalSamples = 128 + 128;
    public IReadOnlyCollection<ushort> Data { get; }

    public CalOasProfile()
    {
        Data = Array.Empty<ushort>();
    }

    public CalOasProfile(IList<ushort> samples)
    {
        Ensure.IsValid(nameof(samples), samples.Count == ExpectedTotalSamples);
        Data = new ReadOnlyCollection<ushort>(samples);
    }

    public byte[] Serialize()
    {
        using var stream = new MemoryStream(512);
        using var writer = new BinaryWriter(stream);
        foreach (var t in Data)
        {
            writer.Write(t);
        }

        return stream.ToArray();
    }

    public override string ToString()
    {
        return string.Join(",", Data);
    }
}

public class CalOasProfileParser : NullableParseableParser<CalOasProfile>
{
    public override CalOasProfile? Parse(byte[]? data)
    {
        // Any other length, including an empty array, yields null instead of an exception. 512 is
        // 256 samples of two bytes.
        if (data == null || data.Length != 512)
        {
            return null;
        }

        using var stream = new MemoryStream(data);
        using var reader = new BinaryReader(stream);
        var samples = new List<ushort>(CalOasProfile.ExpectedTotalSamples);

        for (var i = 0; i < CalOasProfile.ExpectedTotalSamples; i++)
        {
            samples.Add(reader.ReadUInt16());
        }

        return new CalOasProfile(samples);
    }
}
