/*
 * Decodes a ClfResult from a packed little-endian record of 182 bytes, read field by field in
 * order. The first 90 bytes hold the result header, the sensor errors, the limit, the orientation
 * and a reserved word. The remaining 92 bytes hold rejector state, ending in 17 type and error
 * pairs. Bad lengths are logged at debug level and yield null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum.Configuration;

namespace ZenvoVo.Platinum.Protocol
{
    public class ClfResultParser : NullableParseableParser<ClfResult>
    {
        private static readonly ILog Logger = LogProvider.For<ClfResultParser>();

        public override ClfResult Parse(byte[] data)
        {
            // Accepts any non-empty multiple of 182 bytes but reads only the first record, so for
            // a 364-byte buffer the second half is never read.
            if (data == null || (data.Length == 0) || ((data.Length % ClfResult.ExpectedSizeBytes) != 0))
            {
                Logger.Debug($"Invalid data length: {data?.Length}");

                // Of the rejected lengths, only 12 or 24 bytes are also logged as ASCII text, and
                // both branches return null.
                if (data == null || ((data.Length != 12) && (data.Length != 24)))
                {
                    return null;
                }

                Logger.Debug($"Encoded data: {Encoding.ASCII.GetString(data)}");
                return null;
            }

            using var ms = new MemoryStream(data);
            using var reader = new BinaryReader(ms);
            // The reads below depend on this exact order: bytes 0 to 12 hold validity, label,
            // group, value and error.
            var isValid = reader.ReadBoolean();
            var label = reader.ReadInt16();
            var group = reader.ReadInt16();
            var value = reader.ReadInt32();
            var error = reader.ReadInt32();
            var sensorErrors = new List<int>();
            // The 17 four-byte sensor errors occupy bytes 13 through 80.
            for (var index = 0; index < ClfResult.MaxSensorCount; ++index)
            {
                var sensorError = reader.ReadInt32();
                sensorErrors.Add(sensorError);
            }

            var limit = reader.ReadInt32();
            // A single byte is cast straight to the enum, so values outside its members pass
            // through as they are.
            var orientation = (PlatinumEnabledDirections)reader.ReadByte();

            // Four reserved bytes at offsets 86 to 89 are read only to move the stream to the
            // rejector block.
            var reserved1 = reader.ReadInt32();

            var isRejectorConfigValid = reader.ReadBoolean();
            var rejectorCount = reader.ReadByte();
            var rejectorsFailed = reader.ReadByte();
            var rejectorFails = reader.ReadUInt32();
            var rejectorErrors = new List<RejectorErrorResult>();
            // Always 17 five-byte entries, each a type byte plus a 32-bit error, whatever
            // rejectorCount holds; they fill offsets 97 through 181.
            for (var index = 0; index < ClfResult.RejectorMaxErrorLogEntries; ++index)
            {
                var rejectorType = reader.ReadByte();
                var rejectorError = reader.ReadInt32();
                rejectorErrors.Add(new RejectorErrorResult
                {
                    Type = (RejectorType)rejectorType,
                    Error = rejectorError
                });
            }

            return new ClfResult
            {
                IsValid = isValid,
                Label = label,
                Group = group,
                Value = value,
                Error = error,
                SensorErrors = sensorErrors,
                Limit = limit,
                Orientation = orientation,
                RejectorResult = new RejectorResult
                {
                    IsValid = isRejectorConfigValid,
                    TotalRejectors = rejectorCount,
                    RejectorsFailed = rejectorsFailed,
                    FailedMask = rejectorFails,
                    Errors = rejectorErrors
                }
            };
        }
    }
}
