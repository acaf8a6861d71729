/*
 * Holds a log message as ASCII text: Serialize encodes it with the ASCIIIz conversion, and the
 * parser decodes the bytes as ASCII and then strips every NUL character, including any terminator.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Format;

namespace ZenvoVo.Platinum.Protocol;

public class LogEntryMessage : IParseable
{
    public string Message { get; set; } = string.Empty;
    
    public byte[] Serialize()
    {
        return Message.ToByteArray(ByteConversionTypes.ASCIIIz);
    }

    public override string ToString()
    {
        return Message;
    }
}

public class LogEntryMessageParser : NullableParseableParser<LogEntryMessage>
{
    public override LogEntryMessage Parse(byte[] data)
    {
        // Null or empty input gives null rather than an empty message.
        if (data is not { Length: > 0 })
            return null;

        return new LogEntryMessage
        {
            Message = System
                .Text
                .Encoding
                .ASCII
                .GetString(data)
                .Replace("\0", "")
        };
    }
}
