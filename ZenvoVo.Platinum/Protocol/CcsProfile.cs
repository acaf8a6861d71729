/*
 * Holds 256 unsigned 32-bit samples and writes them back out as 1024 little-endian bytes, the same
 * layout CcsProfileParser reads.
 */
using System.Collections.ObjectModel;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

public class CcsProfile : IParseable
{
    public const int ExpectedTotalSamples = 256;

    /// <summary>
    /// An instance built this way has no samples, so Serialize returns an empty array and ToString
    /// returns an empty string.
    /// </summary>
    public CcsProfile()
    {
        Data = Array.Empty<uint>();
    }

    public CcsProfile(IList<uint> samples)
    {
        Ensure.IsValid(nameof(samples), (samples.Count == ExpectedTotalSamples));

        // Wraps the caller's list instead of copying it, so later changes to that list show
        // through Data.
        Data = new ReadOnlyCollection<uint>(samples);
    }

    public IReadOnlyCollection<uint> Data { get; }

    public byte[] Serialize()
    {
        using MemoryStream stream = new MemoryStream(ExpectedTotalSamples * sizeof(uint));
        using BinaryWriter writer = new BinaryWriter(stream);
        foreach (uint sample in Data)
        {
            writer.Write(sample);
        }

        return stream.ToArray();
    }

    public override string ToString() => string.Join(",", Data);
}
