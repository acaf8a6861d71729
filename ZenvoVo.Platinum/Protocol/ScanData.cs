using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Core.Utilities;

namespace ZenvoVo.Platinum.Protocol;

/// <summary>
/// Holds one scanned note as five sensors, each with 96 UV, red and IR samples, for 5 x 3 x 96 =
/// 1440 values in all.
/// </summary>
public class ScanData : IParseable
{
    private static readonly ILog Logger = LogProvider.For<ScanData>();

    public ScanData() : this(null)
    {
    }

    /// <summary>
    /// A null array gives all-zero samples; any other length than 1440 throws from SetData.
    /// </summary>
    public ScanData(ushort[]? rawData)
    {
        Sensor0 = new ScanSensorData();
        Sensor1 = new ScanSensorData();
        Sensor2 = new ScanSensorData();
        Sensor3 = new ScanSensorData();
        Sensor4 = new ScanSensorData();

        SetData(rawData);
    }

    public ScanSensorData Sensor0 { get; set; }
    public ScanSensorData Sensor1 { get; set; }
    public ScanSensorData Sensor2 { get; set; }
    public ScanSensorData Sensor3 { get; set; }
    public ScanSensorData Sensor4 { get; set; }

    /// <summary>
    /// Throws IndexOutOfRangeException when sample is outside the stored array, which holds 96
    /// entries unless replaced.
    /// </summary>
    public ushort this[SensorName sensor, Wavelength wavelength, int sample]
    {
        get => this[sensor, wavelength][sample];
        set => this[sensor, wavelength][sample] = value;
    }

    /// <summary>
    /// The setter stores the given array itself, so later changes to the caller's array show up
    /// here, and its length is not checked.
    /// </summary>
    public ushort[] this[SensorName sensor, Wavelength wavelength]
    {
        get
        {
            var sensorData = this[sensor];
            return wavelength switch
            {
                Wavelength.Uv => sensorData.UvData,
                Wavelength.Red => sensorData.RedData,
                Wavelength.Ir => sensorData.IrData,
                _ => throw new ArgumentOutOfRangeException(nameof(wavelength), wavelength, null)
            };
        }
        set
        {
            var sensorData = this[sensor];
            switch (wavelength)
            {
                case Wavelength.Uv:
                    sensorData.UvData = value;
                    break;
                case Wavelength.Red:
                    sensorData.RedData = value;
                    break;
                case Wavelength.Ir:
                    sensorData.IrData = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(wavelength), wavelength, null);
            }
        }
    }

    /// <summary>
    /// Values outside the five defined sensors throw ArgumentOutOfRangeException in both getter and
    /// setter.
    /// </summary>
    public ScanSensorData this[SensorName sensor]
    {
        get => sensor switch
        {
            SensorName.Sensor0 => Sensor0,
            SensorName.Sensor1 => Sensor1,
            SensorName.Sensor2 => Sensor2,
            SensorName.Sensor3 => Sensor3,
            SensorName.Sensor4 => Sensor4,
            _ => throw new ArgumentOutOfRangeException(nameof(sensor), sensor, null)
        };
        set
        {
            switch (sensor)
            {
                case SensorName.Sensor0:
                    Sensor0 = value;
                    break;
                case SensorName.Sensor1:
                    Sensor1 = value;
                    break;
                case SensorName.Sensor2:
                    Sensor2 = value;
                    break;
                case SensorName.Sensor3:
                    Sensor3 = value;
                    break;
                case SensorName.Sensor4:
                    Sensor4 = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sensor), sensor, null);
            }
        }
    }

    /// <summary>
    /// Full-scale sample value, used by AsBitmap to scale samples into 0..255 colour channels.
    /// </summary>
    public const int Resolution = 4096;
    /// <summary>
    /// Must equal SensorCount * WavelengthCount * ScanSensorData.SamplesPerWavelength, that is 5 *
    /// 3 * 96 = 1440.
    /// </summary>
    public const int ExpectedSize = 1440;
    public const int SensorCount = 5;
    public const int WavelengthCount = 3;

    /// <summary>
    /// Enumerates in declared enum order; Flatten, SetData and Serialize all rely on this order for
    /// their layout.
    /// </summary>
    public static IEnumerable<SensorName> SensorNames =>
        Enum.GetValues(typeof(SensorName)).Cast<SensorName>();

    public static IEnumerable<Wavelength> Wavelengths =>
        Enum.GetValues(typeof(Wavelength)).Cast<Wavelength>();

    /// <summary>
    /// Builds a 96 x 5 image, one row per sensor, with red in the R channel, IR in G and UV in B.
    /// </summary>
    public System.Drawing.Bitmap AsBitmap()
    {
        const double MAX_INTENSITY = Resolution;

        var bitmap = new System.Drawing.Bitmap(ScanSensorData.SamplesPerWavelength, SensorCount,
            System.Drawing.Imaging.PixelFormat.Format32bppRgb);

        for (var sensor = 4; sensor >= 0; sensor--)
        {
            for (var i = 0; i < ScanSensorData.SamplesPerWavelength; i++)
            {
                // A sample of 2048 maps to (int)(2048 / 4096.0 * 255) = 127. Samples above 4096
                // give a value over 255, which Color.FromArgb rejects with an exception.
                var r = (int)(this[(SensorName)sensor, Wavelength.Red, i] / MAX_INTENSITY * 255);
                var g = (int)(this[(SensorName)sensor, Wavelength.Ir, i] / MAX_INTENSITY * 255);
                var b = (int)(this[(SensorName)sensor, Wavelength.Uv, i] / MAX_INTENSITY * 255);
                bitmap.SetPixel(i, sensor, System.Drawing.Color.FromArgb(r, g, b));
            }
        }

        return bitmap;
    }

    /// <summary>
    /// Layout is sensor-major, then wavelength in enum order: Sensor0 UV, Red, IR, then Sensor1,
    /// and so on. This is the same order that SetData reads.
    /// </summary>
    public ushort[] Flatten()
    {
        var flattened = new List<ushort>();
        foreach (var sensor in SensorNames)
        {
            foreach (var wavelength in Wavelengths)
            {
                flattened.AddRange(this[sensor, wavelength]);
            }
        }
        return flattened.ToArray();
    }

    /// <summary>
    /// Writes one line per sensor and wavelength, each with the count, the CRC32 and the first
    /// firstN samples; a firstN of zero or less gives an empty sample list.
    /// </summary>
    public string Summarize(int firstN)
    {
        var sb = new System.Text.StringBuilder();
        foreach (var name in new[] { SensorName.Sensor0, SensorName.Sensor1, SensorName.Sensor2, SensorName.Sensor3, SensorName.Sensor4 })
        {
            var sensor = this[name];
            var crc = sensor.GetCrc32(Wavelength.Uv);
            var sample = string.Join(",", sensor.UvData.Take(firstN));
            sb.AppendLine(
                $"{name}-{nameof(ScanSensorData.UvData)}: Count={sensor.UvData.Length}, CRC32={crc:X8}, [{sample}...]");
            crc = sensor.GetCrc32(Wavelength.Red);
            sample = string.Join(",", sensor.RedData.Take(firstN));
            sb.AppendLine(
                $"{name}-{nameof(ScanSensorData.RedData)}: Count={sensor.RedData.Length}, CRC32={crc:X8}, [{sample}...]");
            crc = sensor.GetCrc32(Wavelength.Ir);
            sample = string.Join(",", sensor.IrData.Take(firstN));
            sb.AppendLine(
                $"{name}-{nameof(ScanSensorData.IrData)}: Count={sensor.IrData.Length}, CRC32={crc:X8}, [{sample}...]");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Cuts the flat array into 96-sample slices in the same sensor-major order that Flatten
    /// writes.
    /// </summary>
    private void SetData(ushort[]? data)
    {
        data ??= new ushort[ExpectedSize];

        if (data.Length != ExpectedSize)
            throw new ArgumentException($"Expected {ExpectedSize} samples, got {data.Length}");

        var index = 0;
        foreach (var name in SensorNames)
        {
            foreach (var wavelength in Wavelengths)
            {
                this[name, wavelength] = data.Slice(index, ScanSensorData.SamplesPerWavelength);
                index += ScanSensorData.SamplesPerWavelength;
            }
        }
    }

    /// <summary>
    /// True when every sample has the same value, such as the all-zero data from the default
    /// constructor; an empty flatten gives false.
    /// </summary>
    public bool IsFlatLine()
    {
        var data = Flatten();
        if (!data.Any()) return false;

        var min = data.Min();
        return Math.Abs(data.Max() - min) < 0.001;
    }

    /// <summary>
    /// Adds the 15 per-array CRC32 values with unchecked uint arithmetic, so the sum wraps on
    /// overflow instead of throwing.
    /// </summary>
    public uint CalculateChecksum()
    {
        return SensorNames.Aggregate(0U, (checksum, sensor) =>
            Wavelengths.Aggregate(checksum,
                (checksumInner, wavelength) => checksumInner + this[sensor].GetCrc32(wavelength)));
    }

    /// <summary>
    /// Each byte array is read as little-endian UInt16 values, filled from index 0; a trailing odd
    /// byte is ignored. More than 96 values throws from the indexer.
    /// </summary>
    public static ScanData FromMap(Dictionary<Tuple<SensorName, Wavelength>, byte[]> dataCollected)
    {
        var data = new ScanData();
        foreach (var key in dataCollected.Keys)
        {
            var sensor = key.Item1;
            var wavelength = key.Item2;
            var valueMap = dataCollected[key];
            // A null entry stops the loop, so any keys not yet visited stay at zero.
            if (valueMap == null)
            {
                Logger.Error($"Incomplete data read for {sensor.GetEnumName()}-{wavelength.GetEnumName()}");
                break;
            }

            var dataSize = valueMap.Length / 2;
            using var stream = new MemoryStream(valueMap);
            using var reader = new BinaryReader(stream);
            for (var i = 0; i < dataSize; i++)
                data[sensor, wavelength, i] = reader.ReadUInt16();
        }
        return data;
    }

    /// <summary>
    /// Writes the arrays in the same sensor-major, wavelength order as Flatten.
    /// </summary>
    public byte[] Serialize()
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);

        foreach (var sensor in SensorNames)
        {
            foreach (var wavelength in Wavelengths)
            {
                writer.Write(this[sensor, wavelength].Serialize());
            }
        }
        return stream.ToArray();
    }
}

/// <summary>
/// Always returns null, whatever the input.
/// </summary>
public class ScanDataParser : NullableParseableParser<ScanData>
{
    public override ScanData? Parse(byte[] data)
    {
        return null;
    }
}

/// <summary>
/// Per-note metrics as laid out by ScanMetricsParser.Parse; the blob is read in order and must be
/// at least 4552 bytes.
/// </summary>
public class ScanMetrics : IParseable
{
    /// <summary>
    /// Input shorter than this makes the parser return null; any longer tail is ignored.
    /// </summary>
    public const int ExpectedSizeBytes = 4552;
    /// <summary>
    /// The tach log area is 300 * 14 = 4200 bytes.
    /// </summary>
    public const int TachLogEntryCount = 300;
    /// <summary>
    /// Each byte becomes one WindowLogEntry, indexed by its position.
    /// </summary>
    public const int WindowLogSizeBytes = 116;
    /// <summary>
    /// 30 bytes deserialized as shorts, giving 15 values.
    /// </summary>
    public const int MonVoltageSizeBytes = 30;

    public ScanMetrics()
    {
        TachLog = [];
        WindowLog = [];
        MonitorVoltages = [];
        BarcodeCal = new CalibrationResult.CalBarcode();
    }

    public ulong Timestamp { get; set; }

    /// <summary>
    /// Rejection reason code
    /// </summary>
    public byte RejectReasonCode { get; set; }

    public string RejectReasonString { get; set; } = string.Empty;

    public byte JamReason { get; set; }

    public string JamReasonString { get; set; } = string.Empty;

    // Reset and not stolen                          = 0x00
    // The bill has been stolen from an input window = 0x01
    // The bill has been stolen from an output window = 0x02
    // The lever never returned after this bill was ejected= 0x03
    // Another bill was identified as a rejected replay = 0x04
    // Another bill was identified as a stolen replay = 0x05
    public byte StealReason { get; set; }

    public string StealReasonString { get; set; } = string.Empty;

    public bool ValDataOverflow { get; set; }

    /// <summary>
    /// the bill length in tachs
    /// </summary>
    public uint BillLengthTachs { get; set; }

    /// <summary>
    /// how many tachs we used to read the validataion sensors
    /// </summary>
    public ushort ValArraySampleTachCount { get; set; }

    /// <summary>
    /// # tach samples used for the upper barcode read (10bit)
    /// </summary>
    public ushort UpperBarcodeTachSampleCount { get; set; }

    /// <summary>
    /// # tach samples used for the lower barcode read (10bit)
    /// </summary>
    public ushort LowerBarcodeTachSampleCount { get; set; }

    /// <summary>
    /// how many tachs we used before we entered upper barcode window
    /// </summary>
    public ushort TachsToStartUpperBarcode { get; set; }

    /// <summary>
    /// how many tachs we used before we entered lower barcode window
    /// </summary>
    public ushort TachsToStartLowerBarcode { get; set; }

    /// <summary>
    /// how many tachs we used from bezel to validation windows
    /// </summary>
    public ushort TachsToStart { get; set; }

    /// <summary>
    /// how many tachs we used to get the note into position to start scan
    /// </summary>
    public ushort TachsToArray { get; set; }

    /// <summary>
    /// How many tachs we used before we were pressed against the glass
    /// </summary>
    public ushort TachsToLever { get; set; }

    /// <summary>
    /// How many tachs to lift the lever
    /// </summary>
    public ushort TachsToLeaveArray { get; set; }

    /// <summary>
    /// how many tachs we used to get to the scanlift window
    /// </summary>
    public ushort TachsToEscrow { get; set; }

    /// <summary>
    /// how many tachs we used after the lever reset, but before mechanics could start to return the rejected bill
    /// </summary>
    public ushort RejTachsToLever { get; set; }

    /// <summary>
    /// how many tachs to lift the lever on a reject
    /// </summary>
    public ushort RejTachsToLeaveLever { get; set; }

    /// <summary>
    /// OAS before the scan
    /// </summary>
    public ushort PreScanOas { get; set; }

    /// <summary>
    /// OAS after the scan
    /// </summary>
    public ushort PostScanOas { get; set; }

    // Tach stats
    // ----------

    /// <summary>
    /// the average time between tach interruptions
    /// </summary>
    public uint TachTimeAvgUs { get; set; }

    /// <summary>
    /// the minimum time between tach interruptions
    /// </summary>
    public ushort TachTimeMinUs { get; set; }

    /// <summary>
    /// the maximum time between tach interruptions
    /// </summary>
    public ushort TachTimeMaxUs { get; set; }

    /// <summary>
    /// the average time between sample times i.e. tach edges
    /// </summary>
    public uint SampleTimeAvgUs { get; set; }

    /// <summary>
    /// the minimum time between sample times i.e. tach edges
    /// </summary>
    public ushort SampleTimeMinUs { get; set; }

    /// <summary>
    /// the maximum time between sample times i.e. tach edges
    /// </summary>
    public ushort SampleTimeMaxUs { get; set; }

    /// <summary>
    /// The average time taken to run the tach handler
    /// </summary>
    public uint TachHandlerTimeAvgUs { get; set; }

    /// <summary>
    /// The minimum time taken to run the tach handler
    /// </summary>
    public ushort TachHandlerTimeMinUs { get; set; }

    /// <summary>
    /// The max time taken to run the tach handler
    /// </summary>
    public ushort TachHandlerTimeMaxUs { get; set; }

    /// <summary>
    /// the time in ms that we took to get to the stack shutter
    /// approx 120ms max, however this should never need to be >2^16
    /// </summary>
    public uint TimeToStackMs { get; set; }

    /// <summary>
    /// this is the number of tachs between when we leave the lever to the point we pass the sorting gate whilst stacking.
    /// this is used to write the metric TachsToStack soon after, when we stop moving the motor.
    /// </summary>
    public ushort TachsStackLeaveLever { get; set; }

    /// <summary>
    /// the number of tachs used to time to the punch hole where we perform the final wavelength check.
    /// </summary>
    public ushort TachsToStack { get; set; }

    /// <summary>
    /// the peak value found when identifying the note presence from the lever sensor
    /// this will help ensure we have good margin on the threshold at the upper end (e.g. if currency colour is different)
    /// </summary>
    public ushort MaxLeverValue { get; set; }

    /// <summary>
    /// There had to have been >=1500 tachs for a scan to happen.
    /// This is the number of tachs recorded while logging has made its way through the transport.
    /// If we did a faster transports than value would be 1500.
    /// </summary>
    public uint TachLogTachCount { get; set; }

    /// <summary>
    /// The timestamp of the first log tach. Since logging is started based off the FSM, this will most likely be ~1500ms
    /// since the bill was detected at the bezel (well... this logging mechanism was implemented this way)
    /// </summary>
    public ulong TachLogEpoch { get; set; }

    /// <summary>
    /// Log of what happened during every tach.
    /// </summary>
    public ScanTachLogEntry[] TachLog { get; set; }

    /// <summary>
    /// Log of every note presence action that happened relative to a tach.
    /// </summary>
    public WindowLogEntry[] WindowLog { get; set; }

    /// <summary>
    /// The monitor voltages recorded after the bill has been punched into the stack.
    /// </summary>
    public ushort[] MonitorVoltages { get; set; }

    public CalibrationResult.CalBarcode BarcodeCal { get; set; }
    public bool JamFlagBillAtBezel { get; set; }
    public bool JamFlagBillAtArray { get; set; }
    public bool JamFlagBillAtLever { get; set; }

    /// <summary>
    /// Parse-only type; calling Serialize always throws.
    /// </summary>
    public byte[] Serialize()
    {
        throw new NotSupportedException("Scan metrics cannot be serialized.");
    }
}

public class ScanMetricsParser : NullableParseableParser<ScanMetrics>
{
    public override ScanMetrics? Parse(byte[] data)
    {
        if (data == null || data.Length < ScanMetrics.ExpectedSizeBytes)
        {
            return null;
        }

        // Fields are read in the exact wire order, little-endian, so do not reorder these reads.
        var bytes = new MemoryStream(data);
        var reader = new BinaryReader(bytes);

        var timestamp = reader.ReadUInt64();
        var rejectReasonCode = reader.ReadByte();
        // Each reason string takes a fixed 32-byte ASCII field.
        var rejectReasonString = reader.ReadAsciiString(32);
        var jamReason = reader.ReadByte();
        var jamReasonString = reader.ReadAsciiString(32);
        var stealReason = reader.ReadByte();
        var stealReasonString = reader.ReadAsciiString(32);
        var valDataOverflow = reader.ReadBoolean();
        var billLengthTachs = reader.ReadUInt32();
        var valArraySampleTachCount = reader.ReadUInt16();
        var upperBarcodeTachSampleCount = reader.ReadUInt16();
        var lowerBarcodeTachSampleCount = reader.ReadUInt16();
        var tachsToStartUpperBarcode = reader.ReadUInt16();
        var tachsToStartLowerBarcode = reader.ReadUInt16();
        var tachsToStart = reader.ReadUInt16();
        var tachsToArray = reader.ReadUInt16();
        var tachsToLever = reader.ReadUInt16();
        var tachsToLeaveArray = reader.ReadUInt16();
        var tachsToEscrow = reader.ReadUInt16();
        var rejTachsToLever = reader.ReadUInt16();
        var rejTachsToLeaveLever = reader.ReadUInt16();
        var preScanOas = reader.ReadUInt16();
        var postScanOas = reader.ReadUInt16();
        var tachTimeAvgUs = reader.ReadUInt32();
        var tachTimeMinUs = reader.ReadUInt16();
        var tachTimeMaxUs = reader.ReadUInt16();
        var sampleTimeAvgUs = reader.ReadUInt32();
        var sampleTimeMinUs = reader.ReadUInt16();
        var sampleTimeMaxUs = reader.ReadUInt16();
        var tachHandlerTimeAvgUs = reader.ReadUInt32();
        var tachHandlerTimeMinUs = reader.ReadUInt16();
        var tachHandlerTimeMaxUs = reader.ReadUInt16();
        var timeToStack = reader.ReadUInt32();
        var tachsStackLeaveLever = reader.ReadUInt16();
        var tachsToStack = reader.ReadUInt16();
        var maxLeverValue = reader.ReadUInt16();
        var tachLogTachCount = reader.ReadUInt32();
        var tachLogEpoch = reader.ReadUInt64();
        // Entries whose timestamp is zero are dropped as unused slots, so TachLog can hold
        // fewer than 300 entries.
        var tachLogBytes = reader.ReadBytes(ScanTachLogEntry.ExpectedSize * ScanMetrics.TachLogEntryCount);
        var tachLog = ParserFactory.Instance.Create<PacketedArray<ScanTachLogEntry>>()
            .Parse(tachLogBytes)
            .Where(t => t.TimeStamp != TimeSpan.Zero)
            .ToArray();

        // Casting through sbyte keeps negative state codes, so byte 0xFF becomes -1.
        var windowLog = reader.ReadBytes(ScanMetrics.WindowLogSizeBytes)
            .Select((b, tach) => new WindowLogEntry
            {
                Tach = tach,
                State = (BillPresenceState)(sbyte)b
            })
            .ToArray();

        var monitorBytes = reader.ReadBytes(ScanMetrics.MonVoltageSizeBytes);
        var monitorVoltages = monitorBytes.DeserializeShort();

        // The barcode calibration block takes a fixed 16 bytes.
        var calBarcodeBytes = reader.ReadBytes(CalibrationResult.CalBarcode.ExpectedSizeBytes);
        var barcodeCal = ParserFactory.Instance.Create<CalibrationResult.CalBarcode>().Parse(calBarcodeBytes);

        var bezelJam = reader.ReadBoolean();
        var arrayJam = reader.ReadBoolean();
        var leverJam = reader.ReadBoolean();
        return new ScanMetrics
        {
            Timestamp = timestamp,
            RejectReasonCode = rejectReasonCode,
            RejectReasonString = rejectReasonString,
            JamReason = jamReason,
            JamReasonString = jamReasonString,
            StealReason = stealReason,
            StealReasonString = stealReasonString,
            ValDataOverflow = valDataOverflow,
            BillLengthTachs = billLengthTachs,
            ValArraySampleTachCount = valArraySampleTachCount,
            UpperBarcodeTachSampleCount = upperBarcodeTachSampleCount,
            LowerBarcodeTachSampleCount = lowerBarcodeTachSampleCount,
            TachsToStartUpperBarcode = tachsToStartUpperBarcode,
            TachsToStartLowerBarcode = tachsToStartLowerBarcode,
            TachsToStart = tachsToStart,
            TachsToArray = tachsToArray,
            TachsToLever = tachsToLever,
            TachsToLeaveArray = tachsToLeaveArray,
            TachsToEscrow = tachsToEscrow,
            RejTachsToLever = rejTachsToLever,
            RejTachsToLeaveLever = rejTachsToLeaveLever,
            PreScanOas = preScanOas,
            PostScanOas = postScanOas,
            TachTimeAvgUs = tachTimeAvgUs,
            TachTimeMinUs = tachTimeMinUs,
            TachTimeMaxUs = tachTimeMaxUs,
            SampleTimeAvgUs = sampleTimeAvgUs,
            SampleTimeMinUs = sampleTimeMinUs,
            SampleTimeMaxUs = sampleTimeMaxUs,
            TachHandlerTimeAvgUs = tachHandlerTimeAvgUs,
            TachHandlerTimeMinUs = tachHandlerTimeMinUs,
            TachHandlerTimeMaxUs = tachHandlerTimeMaxUs,
            TimeToStackMs = timeToStack,
            TachsStackLeaveLever = tachsStackLeaveLever,
            TachsToStack = tachsToStack,
            MaxLeverValue = maxLeverValue,
            TachLogTachCount = tachLogTachCount,
            TachLogEpoch = tachLogEpoch,
            TachLog = tachLog,
            WindowLog = windowLog,
            MonitorVoltages = monitorVoltages,
            BarcodeCal = barcodeCal,
            JamFlagBillAtBezel = bezelJam,
            JamFlagBillAtArray = arrayJam,
            JamFlagBillAtLever = leverJam
        };
    }
}
