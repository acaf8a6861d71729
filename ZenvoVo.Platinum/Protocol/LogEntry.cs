/*
 * Round-trips a log entry size as four bytes: Serialize writes it with ToBytesLe, and the parser
 * reads it back with BinaryReader, which is little-endian.
 */
using System.IO;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

public class LogEntry : IParseable
{
    public uint EntrySize;

    public byte[] Serialize()
    {
        return EntrySize.ToBytesLe();
    }
}

public class LogEntryParser : NullableParseableParser<LogEntry>
{
    public override LogEntry Parse(byte[] data)
    {
        // Null, or any length other than four, gives null.
        if (data is not { Length: 4 })
            return null;

        using var ms = new MemoryStream(data);
        using var br = new BinaryReader(ms);
        var entrySize = br.ReadUInt32();

        return new LogEntry
        {
            EntrySize = entrySize
        };
    }
}
