/*
 * Holds one scan of 15 unsigned 16-bit samples decoded from exactly 30 raw bytes, and keeps its
 * own copy of those bytes next to the decoded values. Gain, Current and Tach are not filled by the
 * constructor and are only read by ToString. The indexer finds samples with the same
 * sensor-times-three-plus-wavelength layout that SensorProfile uses.
 */
using System;
using System.IO;
using System.Linq;

namespace ZenvoVo.Platinum.Protocol
{
    public class SuperScan
    {
        private const int ExpectedSampleCount = 15;

        public SuperScan()
            : this(new byte[ExpectedSampleCount * 2]) { }

        public SuperScan(byte[] rawData)
        {
            Core.Ensure.IsNotNull(nameof(rawData), rawData);
            Core.Ensure.IsValid(nameof(rawData), rawData.Length == ExpectedSampleCount * 2);

            Data = new ushort[ExpectedSampleCount];
            using (var ms = new MemoryStream(rawData))
            using (var reader = new BinaryReader(ms))
            {
                for (int i = 0; i < ExpectedSampleCount; i++)
                {
                    // BinaryReader reads little-endian, so the raw bytes 0x01, 0x02 give 513.
                    Data[i] = reader.ReadUInt16();
                }
            }

            // The copy keeps RawData unaffected by later changes to the caller's array. Data and
            // RawData are both settable and are not kept in sync afterwards.
            RawData = new byte[rawData.Length];
            Array.Copy(rawData, RawData, RawData.Length);
        }

        public int Gain { get; set; }
        public int Current { get; set; }
        public int Tach { get; set; }

        public ushort[] Data { get; set; }
        public byte[] RawData { get; set; }

        // gets the sample for the given sensor/led, can be used in place of the data array
        public ushort this[SensorName sensorName, Wavelength wavelength]
        {
            get
            {
                var sensorOffset = (int)sensorName;
                var wavelengthOffset = (int)wavelength;
                return Data[wavelengthOffset + (sensorOffset * 3)];
            }
        }

        public override string ToString()
        {
            // D6 pads each sample to six digits, so 513 prints as "000513". D3 prints a Gain of 7
            // as "007".
            var formattedSamples = string.Join(",", Data.Select((x) => x.ToString("D6")));
 
            return $"G={Gain:D3},C={Current:D3},T={Tach:D3},Data={formattedSamples}";
        }
    }
}
