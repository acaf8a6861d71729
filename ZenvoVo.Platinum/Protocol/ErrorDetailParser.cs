/*
 * Splits a buffer into consecutive 76-byte label records and collects them into an ErrorDetail.
 * Each record is a 32-bit error total, then 17 32-bit sensor errors, then a trailing 32-bit label,
 * all read little-endian in that order.
 */
using System.Collections.Generic;
using System.IO;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol
{
    public class ErrorDetailParser : NullableParseableParser<ErrorDetail>
    {
        public override ErrorDetail Parse(byte[] data)
        {
            // Empty input or a length not divisible by 76 yields null, so a single extra byte
            // discards the whole buffer.
            if (data == null || (data.Length == 0) || ((data.Length % LabelDetail.ExpectedSizeBytesPerLabel) != 0))
            {
                return null;
            }

            using (var ms = new MemoryStream(data))
            using (var reader = new BinaryReader(ms))
            {
                // A 228-byte buffer gives 3 labels; the length check above keeps the reader from
                // running past the end.
                var numOfLabels = data.Length / LabelDetail.ExpectedSizeBytesPerLabel;
                var labelDetailList = new List<LabelDetail>(numOfLabels);
                for (var l = 0; l < numOfLabels; ++l)
                {
                    var errorTotal = reader.ReadInt32();
                    var sensorErrors = new List<int>(LabelDetail.MaxSensorCount);
                    for (var s = 0; s < LabelDetail.MaxSensorCount; ++s)
                    {
                        sensorErrors.Add(reader.ReadInt32());
                    }

                    var lbl = reader.ReadInt32();
                    var labelDetail = new LabelDetail
                    {
                        ErrorTotal = errorTotal,
                        SensorErrors = sensorErrors,
                        Label = lbl
                    };
                    labelDetailList.Add(labelDetail);
                }

                return new ErrorDetail
                {
                    Details = labelDetailList
                };
            }
        }
    }
}
