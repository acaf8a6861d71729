/*
 * Models a 32-byte error record: a signed count byte, a priority byte, a 16-bit value and a
 * 28-byte message field. Serialize writes these in that order, and ErrorReportParser reads them
 * back.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Format;
using ZenvoVo.Platinum.Pubsub;

namespace ZenvoVo.Platinum.Protocol
{
    public class ErrorReport: IParseable
    {
        /// <summary>
        /// The size of the serialized structure.
        /// </summary>
        public const int ExpectedSize = sizeof(sbyte) + sizeof(byte) + sizeof(ushort) + (MessageLength * sizeof(byte));
        /// <summary>
        /// The maximum number of characters in the message text.
        /// </summary>
        public const int MessageLength = 28;

        /// <summary>
        /// The error priority.
        /// </summary>
        public enum ErrorPriority : byte
        {
            Critical,
            Major,
            Minor,
            Low
        }

        public int Count { get; set; }

        public ErrorPriority Priority { get; set; }

        public ushort Value { get; set; }

        /// <summary>
        /// The high byte of Value is kept in place, not shifted: Value 0x0305 gives Reporter
        /// (Publishers)0x0300 and ErrorCode 5.
        /// </summary>
        public Publishers Reporter => (Publishers)(Value & 0xFF00);

        public ushort ErrorCode => (ushort)(Value & 0x00FF);

        public string Message { get; set; }

        public byte[] Serialize()
        {
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                // Count is narrowed to one signed byte, so only values from -128 to 127 come back
                // unchanged after parsing.
                writer.Write((sbyte) Count);
                writer.Write((byte) Priority);
                writer.Write(Value);
                // The message field is always 28 bytes: longer text is cut at 28 characters,
                // shorter text is zero-filled, and each character keeps only its low byte.
                var buff = new byte[MessageLength];
                var msg = Message ?? string.Empty;
                for (var i = 0; i < msg.Length && i < MessageLength; ++i)
                {
                    buff[i] = (byte) msg[i];
                }

                writer.Write(buff);
                return ms.ToArray();
            }
        }
    }
}
