using System.Buffers.Binary;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

/// <summary>
/// A bootloader frame. Both directions start with a big-endian u16 length of what follows:
/// a request is <c>[length][command][arguments]</c>, a reply is <c>[length][status][arguments]</c>
/// where status 0 means success. A request is built from the command byte, gets its arguments
/// with <see cref="Add"/> and its length with <see cref="Package"/>.
/// </summary>
public class BootloaderPacket : IParseable
{
    private byte[] _data;

    public BootloaderPacket(byte[] data) => _data = data ?? [];

    public int Count => _data.Length;

    public void Add(byte[] args) => _data = _data.Concat(args ?? []);

    /// <summary>
    /// Puts the length in front of the command and arguments.
    /// </summary>
    public void Package()
    {
        var length = new byte[2];
        BinaryPrimitives.WriteUInt16BigEndian(length, (ushort)_data.Length);
        _data = length.Concat(_data);
    }

    public byte[] Serialize() => _data;

    public static implicit operator byte[](BootloaderPacket packet) => packet.Serialize();
}

public class BootloaderPacketParser : BaseModelParser<BootloaderPacket>
{
    public override BootloaderPacket Parse(byte[] data) => new(data);
}

/// <summary>
/// A bootloader reply: its status and the arguments after it.
/// </summary>
public class BootloaderResponse(byte status, byte[] args) : IParseable
{
    public ReturnCode GetReturnCode() => status == 0 ? ReturnCode.Success : ReturnCode.Error;

    public T ParseArgs<T>() where T : IParseable => ParserFactory.Instance.Create<T>().Parse(args);
}

/// <summary>
/// Reads a whole reply frame, length included; null when it holds no status.
/// </summary>
public class BootloaderResponseParser : BaseModelParser<BootloaderResponse>
{
    public override BootloaderResponse Parse(byte[] data)
        => data is { Length: >= 3 } ? new BootloaderResponse(data[2], data[3..]) : null;
}

/// <summary>
/// The flash ranges whose CRC-32 the bootloader checks: per range its start address, length and
/// CRC, each u32 little-endian.
/// </summary>
public class BootloaderCrcRanges : IParseable
{
    public List<(uint Start, uint Length, uint Crc)> Ranges { get; } = [];
}

public class BootloaderCrcRangesParser : BaseModelParser<BootloaderCrcRanges>
{
    public override BootloaderCrcRanges Parse(byte[] data)
    {
        var ranges = new BootloaderCrcRanges();
        for (var i = 0; i + 12 <= (data?.Length ?? 0); i += 12)
            ranges.Ranges.Add((BitConverter.ToUInt32(data, i), BitConverter.ToUInt32(data, i + 4), BitConverter.ToUInt32(data, i + 8)));
        return ranges;
    }
}
