using System.Text;
using ZenvoVo.Core;
using ZenvoVo.Core.Utilities;

namespace ZenvoVo.Platinum.Protocol;

/// <summary>
/// The calibration profile of a Platinum device.
/// </summary>
public class CalProfile : IParseable
{
    /// <summary>
    /// Absolute size of total samples in a calibration profile.
    /// </summary>
    public const int TotalSamples = (SampleCount * AfeSensorCount * 3);

    /// <summary>
    /// Absolute size of calibration profile in bytes.
    /// </summary>
    public const int ExpectedSizeBytes = sizeof(uint) + sizeof(uint) * 2 + TotalSamples * sizeof(ushort);

    /// <summary>
    /// The total number of AFE modules.
    /// </summary>
    public const int AfeSensorCount = 5;

    /// <summary>
    /// The resolution of a single wavelength for a single AFE.
    /// </summary>
    public const int SampleCount = 256;

    /// <summary>
    /// The Identification signature of Calibration Profile.
    /// </summary>
    public uint Magic { get; }

    /// <summary>
    /// The hash of CalProfile.
    /// </summary>
    public uint Checksum { get; }

    /// <summary>
    /// The revision of CalProfile, this is bound to firmware.
    /// </summary>
    public uint Revision { get; }

    /// <summary>
    /// Retrieve UV custom calibration data from CalProfile.
    /// </summary>
    public ushort[][] UvData { get; }

    /// <summary>
    /// Retrieve visible red light custom calibration data from CalProfile.
    /// </summary>
    public ushort[][] RedData { get; }

    /// <summary>
    /// Retrieve IR light custom calibration data from CalProfile.
    /// </summary>
    public ushort[][] IrData { get; }

    /// <summary>
    /// Type of Calibration Profile.
    /// </summary>
    public CalProfileType ProfileType
    {
        get
        {
            // Only these three signatures map to a named type. Any other Magic, including that of
            // a profile made by the parameterless constructor, reads as Unknown.
            return Magic switch
            {
                1313878064u => CalProfileType.Paperless,
                1198484580u => CalProfileType.Golden,
                1464873008u => CalProfileType.Paper,
                _ => CalProfileType.Unknown
            };
        }
    }

    /// <summary>
    /// Creates a new instance of Calibration Profile.
    /// </summary>
    public CalProfile()
    {
        // Each channel starts as five rows of 256 zero samples, the shape of a parsed profile.
        UvData = MakeNewCalArray();
        RedData = MakeNewCalArray();
        IrData = MakeNewCalArray();
    }

    /// <summary>
    /// Samples arrive as one flat list of 3840 values (3 channels x 5 AFEs x 256) in UV, red, IR
    /// order. The count is checked before any field is set.
    /// </summary>
    internal CalProfile(uint magic, uint checksum, uint revision, IList<ushort> samples)
    {
        Ensure.IsValid(nameof(samples), samples.Count == TotalSamples);

        Magic = magic;
        Checksum = checksum;
        Revision = revision;

        // Each block is 1280 values (5 x 256). idx advances by the block just taken, so red starts
        // at 1280 and IR at 2560.
        var idx = 0;
        var uvBlock = samples.Skip(idx).Take(SampleCount * AfeSensorCount).ToArray();
        idx += uvBlock.Length;
        UvData = MakeNewCalArray();
        CopyToArray(UvData, uvBlock);

        var redBlock = samples.Skip(idx).Take(SampleCount * AfeSensorCount).ToArray();
        idx += redBlock.Length;
        RedData = MakeNewCalArray();
        CopyToArray(RedData, redBlock);

        var irBlock = samples.Skip(idx).Take(SampleCount * AfeSensorCount).ToArray();
        IrData = MakeNewCalArray();
        CopyToArray(IrData, irBlock);
    }

    /// <summary>
    /// Builds one channel as five rows of 256. The check ties the literal row count to
    /// AfeSensorCount, so both must change together.
    /// </summary>
    private static ushort[][] MakeNewCalArray()
    {
        var result = new[]
        {
            new ushort[SampleCount],
            new ushort[SampleCount],
            new ushort[SampleCount],
            new ushort[SampleCount],
            new ushort[SampleCount]
        };

        Ensure.IsValid(nameof(result), (result.Length == AfeSensorCount));

        return result;
    }

    /// <summary>
    /// Serialize the contents of a Profile into a byte array that can be moved between processes.
    /// </summary>
    /// <returns>
    /// An array of bytes that represents this Profile.
    /// </returns>
    public byte[] Serialize()
    {
        // The write order of header fields and channel rows must stay in step with the order
        // CalProfileParser reads them.
        using var ms = new MemoryStream(ExpectedSizeBytes);
        using var writer = new BinaryWriter(ms);
        writer.Write(Magic);
        writer.Write(Checksum);
        writer.Write(Revision);
        foreach (var profile in new[] { UvData, RedData, IrData })
        {
            for (var i = 0; i < AfeSensorCount; i++)
            {
                writer.Write(profile[i].Serialize());
            }
        }

        return ms.ToArray();
    }

    /// <summary>
    /// Converts to csv.
    /// </summary>
    public string ToCsv()
    {
        try
        {
            var sb = new StringBuilder();
            // The header is wavelength,afe,0,1,...,255. Fifteen rows follow, one per channel and
            // AFE, with wavelength 0 = UV, 1 = red and 2 = IR.
            var header = $"wavelength,afe,{string.Join(",", Enumerable.Range(0, SampleCount))}";
            sb.AppendLine(header);
            var wavelengthIndex = 0;
            foreach (var profile in new ushort[][][] {UvData, RedData, IrData})
            {
                for (var afeIndex = 0; afeIndex < AfeSensorCount; afeIndex++)
                {
                    sb.AppendLine($"{wavelengthIndex},{afeIndex},{string.Join(",", profile[afeIndex])}");
                }
                ++wavelengthIndex;
            }
            return sb.ToString();
        }
        catch (Exception)
        {
            // Any failure while building yields an empty string rather than a partial CSV.
            return string.Empty;
        }
    }

    /// <summary>
    /// Export the calibration profile to file.
    /// </summary>
    /// <param name="outFile">The path of output file.</param>
    /// <returns>The boolean to specify success or failure.</returns>
    public bool ExportBinary(string outFile)
    {
        try
        {
            // FileMode.Create replaces an existing file. Any exception, such as a path or access
            // error, is reported as false.
            using var fs = new FileStream(outFile, FileMode.Create);
            using var writer = new BinaryWriter(fs);
            // Writing a byte array adds no length prefix, so the file holds exactly the serialized
            // profile.
            writer.Write(Serialize());
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Verify the checksum of calibration profile.
    /// </summary>
    /// <returns>The boolean to specify success or failure.</returns>
    public bool IsChecksumValid()
    {
        // The CRC32 covers Revision and the UV, red and IR samples only, leaving out Magic and
        // Checksum. This byte order must stay as it is for stored checksums to match.
        using var s = new MemoryStream();
        using (var writer = new BinaryWriter(s))
        {
            writer.Write(Revision);
            writer.Write(UvData.SelectMany(x => x.Serialize()).ToArray());
            writer.Write(RedData.SelectMany(x => x.Serialize()).ToArray());
            writer.Write(IrData.SelectMany(x => x.Serialize()).ToArray());
            return Crc32.ComputeChecksum(s.ToArray()) == Checksum;
        }
    }

    /// <summary>
    /// Create calibration file statistics.
    /// </summary>
    /// <returns>An Instance of CalProfileStat.</returns>
    public CalProfileStat CreateStat()
    {
        // Evaluate runs before IsPassingMonotonicCheck is read into the stat.
        var check = new CalibrationAnalyzer.CalProfileCheck(this);
        check.Evaluate();
        var (irMin, irMax) = SafeMinMax(IrData);
        var (redMin, redMax) = SafeMinMax(RedData);
        var (uvMin, uvMax) = SafeMinMax(UvData);
        return new CalProfileStat
        {
            ProfileType = ProfileType.ToString(),
            IsMonotonicInc = check.IsPassingMonotonicCheck,
            IrMinimum = irMin,
            IrMaximum = irMax,
            RedMinimum = redMin,
            RedMaximum = redMax,
            UvMinimum = uvMin,
            UvMaximum = uvMax
        };
    }

    /// <summary>
    /// Returns (-1, -1) for null or row-less data. -1 lies outside the ushort range, so it cannot
    /// be mistaken for a real sample. Min and max span all AFE rows of the channel.
    /// </summary>
    private static (int, int) SafeMinMax(ushort[][] data)
    {
        if ((data == null) || (data.Length == 0))
        {
            return (-1, -1);
        }

        var min = data.SelectMany(v => v).Min();
        var max = data.SelectMany(v => v).Max();
        return (min, max);
    }

    /// <summary>
    /// Row i takes source[i * 256 + j], so AFE 2, sample 10 comes from index 522. The guard
    /// requires rows x row length to equal the source count (5 x 256 = 1280).
    /// </summary>
    private static void CopyToArray(ushort[][] destination, IReadOnlyList<ushort> source)
    {
        Ensure.IsValid(nameof(destination), (destination.Any() && ((destination.First().Length * destination.Length) == source.Count)));
        for (int i = 0; i < AfeSensorCount; i++)
        {
            for (int j = 0; j < SampleCount; j++)
            {
                destination[i][j] = source[(i * SampleCount) + j];
            }
        }
    }
}
