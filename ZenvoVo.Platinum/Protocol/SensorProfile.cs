/*
 * Stores gain and current settings as two 15-byte tables indexed by sensor times three plus
 * wavelength, and moves them between a 30-byte binary form and comma-separated text. Serialize
 * writes all gains then all currents, which is the layout SensorProfileParser reads back; ToCsv
 * and FromCsv handle the text form kept in a file. The four get and set methods share one index
 * formula, so the numeric values of SensorName and Wavelength decide which slot each call touches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol
{
    public class SensorProfile : IParseable
    {
        /// <summary>
        /// Fifteen gain bytes followed by fifteen current bytes.
        /// </summary>
        public const int ExpectedSizeBytes = 30;

        private readonly byte[] _gain;
        private readonly byte[] _current;

        public SensorProfile()
            : this(new byte[15], new byte[15]) { }

        public SensorProfile(IEnumerable<byte> gain, IEnumerable<byte> current)
        {
            // ToArray gives the profile its own arrays, so later changes to the caller's sequences
            // do not reach it.
            _gain = gain.ToArray();
            _current = current.ToArray();

            Ensure.IsValid(nameof(gain), _gain.Length == 15);
            Ensure.IsValid(nameof(current), _current.Length == 15);
        }

        [JsonIgnore]
        public IReadOnlyCollection<byte> Gain => _gain;
        /// <summary>
        /// Joined with bare commas, for example "4,4,0", unlike the ", " separator ToCsv uses.
        /// </summary>
        public string GainString => string.Join(",", (Gain ?? Enumerable.Empty<byte>()).Select(g => $"{g}"));

        [JsonIgnore]
        public IReadOnlyCollection<byte> Current => _current;
        public string CurrentString => string.Join(",", (Current ?? Enumerable.Empty<byte>()).Select(c => $"{c}"));


        public void SetGain(SensorName sensorName, Wavelength wavelength, byte newGain)
        {
            var sensorOffset = (int)sensorName;
            var wavelengthOffset = (int)wavelength;
            // There are three wavelengths per sensor, so sensor value 2 with wavelength value 1
            // lands at index 7. A combination outside 0–14 throws IndexOutOfRangeException.
            var arrayIndex = (sensorOffset * 3) + wavelengthOffset;

            _gain[arrayIndex] = newGain;
        }

        public byte GetGain(SensorName sensorName, Wavelength wavelength)
        {
            var sensorOffset = (int)sensorName;
            var wavelengthOffset = (int)wavelength;
            var arrayIndex = (sensorOffset * 3) + wavelengthOffset;

            return _gain[arrayIndex];
        }

        public void SetCurrent(SensorName sensorName, Wavelength wavelength, byte newCurrent)
        {
            var sensorOffset = (int)sensorName;
            var wavelengthOffset = (int)wavelength;
            var arrayIndex = (sensorOffset * 3) + wavelengthOffset;

            _current[arrayIndex] = newCurrent;
        }

        public byte GetCurrent(SensorName sensorName, Wavelength wavelength)
        {
            var sensorOffset = (int)sensorName;
            var wavelengthOffset = (int)wavelength;
            var arrayIndex = (sensorOffset * 3) + wavelengthOffset;

            return _current[arrayIndex];
        }

        public byte[] Serialize()
        {
            using var ms = new MemoryStream();
            using var writer = new BinaryWriter(ms);

            foreach (var gain in this.Gain)
            {
                writer.Write(gain);
            }

            foreach (var current in this.Current)
            {
                writer.Write(current);
            }

            return ms.ToArray();
        }

        // CSV format:
        // G0R, G0G, G0B, G1R, G1G, G1B, G2R, G2G, G2B, G3R, G3G, G3B, G4R, G4G, G4B
        // C0R, C0G, C0B, C1R, C1G, C1B, C2R, C2G, C2B, C3R, C3G, C3B, C4R, C4G, C4B
        public string ToCsv()
        {
            // All 30 values go on one line, separated by ", ", with a comma between the last gain
            // and the first current, so FromCsv can split the text back into 30 tokens.
            var builder = new StringBuilder();

            builder.Append($"{string.Join(", ", Gain)},");
            builder.Append($"{string.Join(", ", Current)}");

            return builder.ToString();
        }

        public static SensorProfile FromCsv(FileSystemInfo fileInfo)
        {
            var tokens = File.ReadAllText(fileInfo.FullName).Split(',');

            var gains = new List<byte>(15);
            var currents = new List<byte>(15);

            try
            {
                // The first 15 tokens become gains and every later one becomes a current. Too few
                // or too many tokens leave a list whose length fails the constructor's check for
                // exactly 15. byte.Parse accepts the spaces ToCsv leaves around each value.
                foreach (var token in tokens)
                {
                    if (gains.Count != 15)
                    {
                        gains.Add(byte.Parse(token));
                    }
                    else
                    {
                        currents.Add(byte.Parse(token));
                    }
                }
            }
            catch (Exception e) when (e is FormatException or OverflowException)
            {
                // Only unparsable or out-of-range tokens give null, for example "300" or an empty
                // file. File access errors from ReadAllText are not caught.
                return null;
            }

            return new SensorProfile(gains, currents);
        }
    }
}
