using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZenvoVo.Platinum.Protocol;

/// <summary>
/// Acceptance data field where data is arrayed so an individual
/// acceptance count, plus reset count is read for each denomination slot.
/// Each entry is 8 bytes.
/// </summary>
public record LifetimeAcceptanceDataField(string Name, Revlev Version, int Count)
    : ByteField(Name, (uint)(Count * 8), Version)
{
    /// <summary>
    /// Hides the inherited Count so this record exposes the number of 8-byte entries; the size
    /// handed to the base is Count times 8.
    /// </summary>
    public new int Count { get; init; } = Count;

    public IList<TelemetryLifetimeAcceptanceData> ParseMany(byte[] data)
    {
        // The block must be exactly Count * 8 bytes. With Count 4 that is 32 bytes, and any other
        // length throws rather than parsing part of it.
        if (data is null || data.Length != Size) throw new ArgumentException($"Expected {Size} bytes, got {data?.Length ?? 0}");
        List<TelemetryLifetimeAcceptanceData> values = [];
        for (int j = 0; j < Count; j++)
        {
            // Entry j covers bytes j*8 through j*8+7.
            byte[] item = data.Skip(j * 8).Take(8).ToArray();
            values.Add(ParseOne(item));
        }
        return values;
    }

    /// <summary>
    /// Parses a single <see cref="TelemetryLifetimeAcceptanceData"/> entry, consisting of a 32 bit acceptance count and a 32 bit reset count
    /// </summary>
    static TelemetryLifetimeAcceptanceData ParseOne(byte[] data)
    {
        if (data is null || data.Length != 8) throw new ArgumentException($"Expected 8 bytes, got {data?.Length ?? 0}");
        using MemoryStream ms = new(data);
        using BinaryReader br = new(ms);
        // The acceptance count is read first, then the reset count, both little-endian as
        // BinaryReader reads them.
        return new TelemetryLifetimeAcceptanceData(br.ReadUInt32(), br.ReadUInt32());
    }
}
