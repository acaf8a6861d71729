// Stand-in for the acceptor's bootloader: the same simulated device (SimulatedAcceptor.cs) after a
// reboot whose RAM flags name the bootloader. It is one bulk interface, product "Platinum
// Bootloader", and answers each request frame [length u16 big-endian][command][arguments] with
// [length u16 big-endian][status, 0 = success][arguments]. Numbers in arguments are little-endian.
// What it defines of its own:
// - A firmware image is [revision: u16, u16, i32 as in a revision record][body][CRC-32 (IEEE) of
//   all bytes before it, u32]. Blocks are uploaded with command 57 [address][bytes], the first at
//   0xA0000000 and each next one right after the one before; 56 starts an upload too and 85
//   [sequence i32][bytes] appends the next block. Apply (65) checks the image's CRC-32 and
//   refuses it (status 1) when it does not match; an image it accepts becomes the application,
//   whose revision the acceptor then reports, and whose CRC range (55) is [0xA0000000, image
//   length less the CRC, CRC]. The factory application's range is app-crc-range of the data file.
// - Reboot (37) boots the target the RAM flags (89 [target][flags u32]) name, the acceptor unless
//   it is the bootloader; boot-to-target (89 [target]) boots the application (17) or stays (16).
using System.Buffers.Binary;
using ZenvoVo.Core;
using ZenvoVo.Core.Utilities;

namespace ZenvoVo.IO;

internal partial class SimulatedAcceptor
{
    private const uint UploadAddress = 0xA000_0000;
    private const byte Self = 16, App = 17, ApplicationTarget = 34;

    private UsbInterface _bootloader;
    private List<byte> _flash = [];
    private byte[] _appCrcRange;

    /// <summary>Starts the bootloader with a fresh interface.</summary>
    private UsbInterface[] BootBootloader()
    {
        lock (_sync)
        {
            (_ramFlagTarget, _flash) = (0, []);
            _appCrcRange ??= _data["app-crc-range"];
            _bootloader = new UsbInterface(UsbBus.NextIndex(), 0, "PLATINUM:1-1.4:BOOTLOADER", "Platinum Bootloader", _usbSerial)
            {
                HostWrote = OnBootloaderRequest
            };
            return [_bootloader];
        }
    }

    private void OnBootloaderRequest(byte[] data)
    {
        lock (_sync)
        {
            var (status, answer) = data.Length >= 3 && BinaryPrimitives.ReadUInt16BigEndian(data) == data.Length - 2
                ? Bootloader(data[2], data[3..])
                : (1, []);
            _bootloader.Send([(byte)((answer.Length + 1) >> 8), (byte)(answer.Length + 1), (byte)status, .. answer]);
        }
    }

    private (int, byte[]) Bootloader(byte command, byte[] args)
    {
        var target = args.Length > 0 ? args[0] : (byte)0;
        switch (command)
        {
            case 21 when target == Self: return (0, _data["bootloader-revision"]);
            case 21 when target == App: return (0, _firmwareInfo[..8]);
            case 102: return (0, _data["hardware-info"][8..24]);
            case 117: return (0, []);
            case 37:
                _ = Task.Run(() => RestartAsync(_ramFlagTarget == BootloaderTarget, _bootloader));
                return (0, []);
            case 89 when args.Length == 5 && target is BootloaderTarget or ApplicationTarget:
                _ramFlagTarget = target;
                return (0, []);
            case 89 when args.Length == 1 && target is Self or App:
                if (target == App) _ = Task.Run(() => RestartAsync(false, _bootloader));
                return (0, []);
            case 69: return (0, []);
            case 56 when args.Length == 12:
                _flash = [];
                return (0, []);
            case 57 when args.Length > 4 && BinaryPrimitives.ReadUInt32LittleEndian(args) == UploadAddress + _flash.Count:
            case 85 when args.Length > 4 && BinaryPrimitives.ReadInt32LittleEndian(args) * 504 == _flash.Count:
                _flash.AddRange(args[4..]);
                return (0, []);
            case 57 when args.Length > 4 && BinaryPrimitives.ReadUInt32LittleEndian(args) == UploadAddress:
                _flash = [.. args[4..]];
                return (0, []);
            case 65:
                var image = _flash.ToArray();
                _flash = [];
                if (image.Length < 12 || Crc32.ComputeChecksum(image[..^4]) != BinaryPrimitives.ReadUInt32LittleEndian(image.AsSpan(image.Length - 4)))
                    return (1, []);
                image[..8].CopyTo(_firmwareInfo, 0);
                _appCrcRange = [.. UploadAddress.ToBytesLe(), .. ((uint)image.Length - 4).ToBytesLe(), .. image[^4..]];
                return (0, []);
            case 133 or 149 or 55 when target == App:
                return (0, command == 55 ? _appCrcRange : _appCrcRange[8..]);
            case 86: return (0, _data["flash-alignment"]);
            case 54: return (0, _data["flash-size"]);
            case 64: return (0, 504u.ToBytesLe());
            case 87: return (0, [Self]);
            case 103 when target is Self or App: return (0, _data["comm-timeout"]);
            default: return (1, []);
        }
    }
}
