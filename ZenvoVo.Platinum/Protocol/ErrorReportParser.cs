/*
 * Reads one 32-byte ErrorReport in the order Serialize writes it; null or any other length gives
 * null.
 */
using System.IO;
using ZenvoVo.Core;
using ZenvoVo.Core.Format;

namespace ZenvoVo.Platinum.Protocol
{
    public class ErrorReportParser : NullableParseableParser<ErrorReport>
    {
        public override ErrorReport Parse(byte[] data)
        {
            if (data == null || data.Length != ErrorReport.ExpectedSize)
            {
                return null;
            }

            using (var ms = new MemoryStream(data))
            using (var reader = new BinaryReader(ms))
            {
                var count = reader.ReadSByte();
                // The priority byte is cast to the enum without a range check, so values above 3
                // give unnamed enum values.
                var priority = reader.ReadByte();
                var value = reader.ReadUInt16();
                // The 28 raw message bytes are converted with GetPrintableString instead of a
                // plain text decoding.
                var msgBuffer = reader.ReadBytes(ErrorReport.MessageLength);
                return new ErrorReport
                {
                    Count = count,
                    Priority = (ErrorReport.ErrorPriority)priority,
                    Value = value,
                    Message = msgBuffer.GetPrintableString()
                };
            }
        }
    }
}
