/*
 * Reads framed replies from a USB bulk endpoint and hands the assembled bytes to parsers.
 * ReadServerResponse reads a fixed-size header and takes a signed 16-bit payload length from
 * header offset 4. It then reads that many more bytes and parses the header and payload together.
 * Short reads and negative lengths become ServerResponse.Timeout. ReadBootloaderResponse reads a
 * 2-byte big-endian length and then the payload, throwing TimeoutException on a short read.
 */
using System;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Dongle;
using ZenvoVo.IO.Bulk;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.IO;

public class PlatinumBulkDevice : UsbBulkDevice, IPlatinumBulkDevice
{
    private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

    public PlatinumBulkDevice(int deviceIndex) : base(deviceIndex) => ReadMode = UsbBulkMode.ManualSync;

    public ServerResponse ReadServerResponse(TimeSpan? timeOut)
    {
        // A null timeout falls back to the device's ReadTimeout, taken as milliseconds.
        var readTimeout = timeOut ?? TimeSpan.FromMilliseconds(ReadTimeout);
        var buffer = new byte[ServerResponse.ExpectedSize];

        var readResult = ReadTimed(buffer, buffer.Length, readTimeout);
        if (readResult != buffer.Length)
            return ServerResponse.Timeout;
        // The length sits at header bytes 4–5 and is read by BitConverter in host byte order. A
        // value with its top bit set (for example 0x8000, which reads as -32768) is negative and
        // is rejected below.
        var rawLength = BitConverter.ToInt16(buffer, 4);
        if (rawLength < 0)
        {
            Logger.Warn("Invalid payload length {Length}", rawLength);
            return ServerResponse.Timeout;
        }

        // The blob holds the header followed by the payload, so a header of N bytes with a length
        // of 10 gives N+10 bytes.
        var responseBlob = new byte[rawLength + buffer.Length];
        Array.Copy(buffer, responseBlob, buffer.Length);

        // A zero length skips the second read, so the parser receives the header alone.
        if (rawLength > 0)
        {
            var dataBuffer = new byte[rawLength];
            readResult = ReadTimed(dataBuffer, rawLength, readTimeout);

            if (readResult != dataBuffer.Length)
            {
                Logger.Debug($"Failed to complete data read. Expected {dataBuffer.Length} but got {readResult} bytes");
                return ServerResponse.Timeout;
            }
            Array.Copy(dataBuffer, 0, responseBlob, buffer.Length, dataBuffer.Length);
        }

        return ParserFactory
            .Instance
            .Create<ServerResponse>()
            .Parse(responseBlob);
    }

    public BootloaderResponse ReadBootloaderResponse(TimeSpan readTimeout)
    {
        var lengthBuffer = new byte[2];

        if (ReadTimed(lengthBuffer, lengthBuffer.Length, readTimeout) != 2)
            throw new TimeoutException("Failed to read length field");

        // The length is big-endian, so bytes 01 00 give 256. Lengths above 512 return null without
        // reading the payload, which leaves those bytes unread on the endpoint.
        var payloadLength = lengthBuffer.BigEndianToUshort();
        if (payloadLength > 512)
            return null;

        var payload = new byte[payloadLength];
        if (ReadTimed(payload, payload.Length, readTimeout) != payload.Length)
            throw new TimeoutException("Failed to read packet payload field");

        // The length bytes are put back in front of the payload, so the parser sees the whole
        // packet.
        return ParserFactory
               .Instance
               .Create<BootloaderResponse>()
               .Parse(new BootloaderPacket(lengthBuffer.Concat(payload)));
    }
}
