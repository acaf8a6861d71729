/*
 * Drives a device bootloader over a bulk channel by sending one framed command at a time and
 * parsing its reply. Every command goes through Write and then WriteTimed. That path builds a
 * BootloaderPacket from a command byte and its arguments, and writes it under a shared lock. It
 * reads one response and parses the reply arguments into the requested type only when the response
 * code is Success; in every other case it yields default. Callers turn a null result into
 * ReturnCode.Error, "Error" or a fallback value. FlashUpdateTargetAsync chains four steps in
 * order: upload the image, apply it, set RAM flags, then reboot. It stops at the first step that
 * fails. Configuration, firmware-info and serial-number writes are not served and return
 * ApiFailure or null.
 */
using System.Diagnostics;
using ZenvoVo.Core;
using ZenvoVo.Core.Flashing;
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum.Configuration;
using ZenvoVo.Platinum.ConnectionManager;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Serializers;

namespace ZenvoVo.Platinum;

/// <summary>
/// Holds the bulk device, the lock around each request and reply, and a cached firmware revision.
/// </summary>
public class PlatinumBootloader : IPlatinumAcceptor
{
    private static readonly ILog Logger = LogProvider.For<PlatinumBootloader>();
    private readonly IPlatinumBulkDevice _bulkDevice;
    /// <summary>
    /// Address of the first uploaded block; each later block's address moves forward by the
    /// previous block's length.
    /// </summary>
    private const uint UploadAddress = 0xA000_0000;
    /// <summary>
    /// Minutes allowed for ApplyUpdate; the value is used as both the write timeout and the read
    /// timeout.
    /// </summary>
    private const int ApplyUpdateTimeM = 2;
    /// <summary>
    /// Guards a write and the read of its reply together, so that concurrent commands cannot pick
    /// up each other's responses.
    /// </summary>
    private readonly object _readWriteLock = new();

    /// <summary>
    /// Sets the device read and write timeouts to 3000 ms; Write later uses these as the default
    /// timeouts for every command.
    /// </summary>
    public PlatinumBootloader(PlatinumBulkDevice handle)
    {
        Ensure.IsNotNull("handle", handle);
        _bulkDevice = handle;

        _bulkDevice.ReadTimeout = (int)TimeSpan.FromSeconds(3).TotalMilliseconds;
        _bulkDevice.WriteTimeout = (int)TimeSpan.FromSeconds(3).TotalMilliseconds;
    }

    public int DeviceId => _bulkDevice.DeviceId;
    public bool IsDeviceReady => _bulkDevice.IsOpen;
    public int InterfaceId => _bulkDevice.InterfaceNo;
    public Revlev? FirmwareRevision { get; private set; }
    public string UsbSerialNumber => _bulkDevice.SerialNumber;
    
    public Task<ReturnCode> WriteConfigurationAsync(BinaryFile config) => Task.FromResult(ReturnCode.ApiFailure);
    public Task<ReturnCode> WriteConfigurationAsync(ConfigurationBlob config) => Task.FromResult(ReturnCode.ApiFailure);
    public Task<ConfigurationBlob?> ReadConfigurationAsync() => Task.FromResult((ConfigurationBlob?)null);

    /// <summary>
    /// A failing step is reported to the monitor and mapped to ReturnCode.Error, and the later
    /// steps are not attempted. The RAM flags are written before Reboot because Reboot is the last
    /// command sent. Only OperationCanceledException is caught here, and it is reported as a
    /// timeout.
    /// </summary>
    public async Task<ReturnCode> FlashUpdateTargetAsync(BinaryFile firmware, IConnectionManager connectionManager, IProgressMonitor monitor,
        TimeSpan timeout)
    {
        try
        {
            monitor.ReportMessage("Uploading Firmware...");
            var code = await UploadDataAsync(firmware, monitor);
            if (code != ReturnCode.Success)
            {
                monitor.ReportFailure($"Data upload failed: {code}");
                return ReturnCode.Error;
            }

            monitor.ReportMessage("Applying Update. This can take a few minutes...");

            code = await ApplyUpdateAsync();
            if (code != ReturnCode.Success)
            {
                monitor.ReportFailure($"Apply upload failed: {code}");
                return ReturnCode.Error;
            }

            monitor.ReportMessage("Rebooting...");
            code = await SetRamFlagsAsync(RamFlagTarget.Application, RamFlags.ApplicationCheckForUpdate);
            if (code != ReturnCode.Success)
            {
                monitor.ReportFailure($"Set RAM flags failed: {code}");
                return ReturnCode.Error;
            }

            code = await Reboot();
            if (code != ReturnCode.Success)
            {
                monitor.ReportFailure($"Reboot failed: {code}");
                return ReturnCode.Error;
            }

            monitor.ReportMessage("Update Complete");
            return ReturnCode.Success;
        }
        catch (OperationCanceledException)
        {
            monitor.ReportFailure("Flash update timed out");
            return ReturnCode.Timeout;
        }
    }

    /// <summary>
    /// Sends GetRevlev with the single argument byte 0x10. A missing or non-Success reply gives a
    /// default Revlev instead of throwing.
    /// </summary>
    public Task<Revlev> GetFirmwareRevisionAsync()
    {
        var value = Write<Revlev>((byte)BootloaderCommands.GetRevlev, 0x10) ?? new Revlev();
        return Task.FromResult(value);
    }

    /// <summary>
    /// The bootloader does not provide firmware info; the result is always null.
    /// </summary>
    public Task<FirmwareInfo> GetFirmwareInfoAsync() => Task.FromResult((FirmwareInfo?)null);

    public Task<string> GetSerialNumberAsync()
    {
        // On failure this returns the literal "Error", so callers can only tell a failure apart
        // from a real id by that value.
        return Task.FromResult(Write<PacketedHexString>((byte)BootloaderCommands.GetUniqueId)?.Value ?? "Error");
    }

    public Task<ReturnCode> SetSerialNumberAsync(string serialNumber) => Task.FromResult(ReturnCode.ApiFailure);

    public Task<ReturnCode> PingAsync()
    {
        return Task.FromResult(Write<ParseableReturnCode>((byte)BootloaderCommands.Ping)?.Value ?? ReturnCode.Error);
    }

    public Task<ReturnCode> Reboot()
    {
        return Task.FromResult(Write<ParseableReturnCode>((byte)BootloaderCommands.Reboot)?.Value ?? ReturnCode.Error);
    }

    public async Task<bool> IsRevisionAtLeastAsync(Revlev required)
    {
        // Queries the device only on the first call and then reuses the cached value. A failed
        // read caches the default Revlev as well.
        FirmwareRevision ??= await GetFirmwareRevisionAsync();
        return FirmwareRevision >= required;
    }

    public ReturnCode TransmitAesIv(byte[] iv)
    {
        var returnCode = Write<ParseableReturnCode>((byte)BootloaderCommands.TransmitSecKey, iv)?.Value;
        return returnCode ?? ReturnCode.Error;
    }

    public ReturnCode RequestFlashUpdatePermission(uint address, uint checksum, uint totalBlockSize)
    {
        // The arguments are the address, the checksum and the total size, in that order, each
        // encoded with ToBytesLe.
        byte[] args = address.ToBytesLe().Concat(checksum.ToBytesLe()).Concat(totalBlockSize.ToBytesLe());
        return Write<ParseableReturnCode>((byte)BootloaderCommands.FlashRequestDynamic, args)?.Value ?? ReturnCode.Error;
    }

    public ReturnCode SendFlashBlock(int sequenceNumber, byte[] data)
    {
        // The sequence number comes before the block data in the arguments.
        byte[] args = sequenceNumber.ToBytesLe().Concat(data);
        return Write<ParseableReturnCode>((byte)BootloaderCommands.FlashData, args)?.Value ?? ReturnCode.Error;
    }

    /// <summary>
    /// Runs on a worker thread. The file is split into blocks of at most 504 bytes, and each block
    /// is sent with its target address in front of it. Example: 1,200 bytes give blocks of 504, 504
    /// and 192 bytes at 0xA0000000, 0xA00001F8 and 0xA00003F0.
    /// </summary>
    public Task<ReturnCode> UploadDataAsync(BinaryFile data, IProgressMonitor monitor)
    {
        return Task.Run(() =>
        {
            // An empty file returns BadHex before anything is sent to the device.
            if (data.Empty)
            {
                return ReturnCode.BadHex;
            }

            Logger.Debug("Writing {Count} bytes to target", data.Length);
            // A null monitor is replaced so that the progress calls below need no null checks.
            monitor ??= new DevNullMonitor();

            var returnCode = ReturnCode.Error;
            var nextAddress = UploadAddress;
            var blocks = data.GetData().Split<byte>(504).ToList();
            // With 3 blocks, each block adds 33.33 percent.
            var percentPerBlock = 100d / blocks.Count;
            var progress = 0d;
            foreach (var block in blocks)
            {
                var payload = nextAddress.ToBytesLe().Concat(block);
                returnCode = Write<ParseableReturnCode>((byte)BootloaderCommands.UploadData, payload)?.Value ?? ReturnCode.Error;
                // Stops at the first block that is not acknowledged. The remaining blocks are not
                // sent, and returnCode keeps the failing code.
                if (returnCode != ReturnCode.Success)
                {
                    break;
                }

                nextAddress += (uint)block.Length;
                var tempProgress = progress + percentPerBlock;
                // Reports only when the rounded-up percentage changes. With 3 blocks this gives
                // 0.34, then 0.67, then 1.0. With 1,000 blocks (0.1 percent each), about one
                // report in ten blocks gets through.
                if ((int)Math.Ceiling(tempProgress) != (int)Math.Ceiling(progress))
                {
                    monitor.ReportProgress(Math.Ceiling(tempProgress) / 100d);
                }

                progress = tempProgress;
            }

            // Reports full progress whether the loop finished or stopped early.
            monitor.ReportProgress(1);

            Logger.Debug("Data upload result: {Result}", returnCode);
            return returnCode;
        });
    }

    public Task<ReturnCode> ApplyUpdateAsync()
    {
        Logger.Debug("Applying firmware update");
        // 2 × 60 gives a 120-second budget for both the write and the reply.
        var timeout = TimeSpan.FromSeconds(ApplyUpdateTimeM * 60);
        return Task.Run(() =>
        {
            return WriteTimed<ParseableReturnCode>((byte)BootloaderCommands.ApplyUpdate, timeout, timeout)?.Value ?? ReturnCode.Error;
        });
    }
    
    /// <summary>
    /// These queries return null when the device does not answer with Success.
    /// </summary>
    public uint? GetExpectedChecksum(BootTarget target) => Write<PacketedIntegerLe>((byte)BootloaderCommands.GetExpectedCsum, (byte)target)?.Value;
    public uint? GetActualChecksum(BootTarget target) => Write<PacketedIntegerLe>((byte)BootloaderCommands.GetActualCsum, (byte)target)?.Value;
    public uint? GetFlashAlignment() => Write<PacketedIntegerLe>((byte)BootloaderCommands.GetFlashAlignment)?.Value;
    public uint? GetFlashSize() => Write<PacketedIntegerLe>((byte)BootloaderCommands.GetFlashSize)?.Value;
    public uint? GetDynamicBlockSize() => Write<PacketedIntegerLe>((byte)BootloaderCommands.GetMaxFlashBlockSize)?.Value;
    public BootTarget? GetBootId()
    {
        var result = Write<PacketedByte>((byte)BootloaderCommands.GetBootId);
        // A missing reply or a reply without a byte gives null; otherwise the byte is cast to
        // BootTarget.
        return result?.Value == null ? null : (BootTarget)result.Value.Value;
    }

    /// <summary>
    /// Sends raw command byte 89 with the target as its only argument.
    /// </summary>
    public ReturnCode BootToTarget(BootTarget target) => Write<ParseableReturnCode>(89, new[]
    {
        (byte)target
    })?.Value ?? ReturnCode.Error;

    public Task<ReturnCode> SetRamFlagsAsync(RamFlagTarget target, RamFlags flags)
    {
        return Task.Run(() =>
        {
            // Builds 5 bytes: one placeholder byte, which is then overwritten with the target,
            // followed by the flags from ToBytesLe.
            var args = new byte[1].Concat(((uint)flags).ToBytesLe());
            args[0] = (byte)target;
            var value = Write<ParseableReturnCode>((byte)BootloaderCommands.SetRamFlags, args)?.Value;
            return value ?? ReturnCode.Error;
        });
    }

    public BootloaderCrcRanges GetCrcRanges(BootTarget target) => Write<BootloaderCrcRanges>((byte)BootloaderCommands.GetCrcRanges, (byte)target);
    public uint? GetCommTimeout(BootTarget target) => Write<PacketedIntegerLe>((byte)BootloaderCommands.GetCommTimeout, (byte)target)?.Value;
    /// <summary>
    /// Same request as GetFirmwareRevisionAsync.
    /// </summary>
    public Task<Revlev> GetBootloaderRevisionAsync() => GetFirmwareRevisionAsync();

    public Task<string> ReadUniqueIdAsync() => GetSerialNumberAsync();
    
    /// <summary>
    /// Conditional("DEBUG") removes calls to this method from non-DEBUG builds. The method sends
    /// the bytes unframed and reads a 2-byte big-endian length. It then reads up to 512 bytes of
    /// that length; for example, header bytes 0x01 0x04 give 260.
    /// </summary>
    [Conditional("DEBUG")]
    public void WriteRaw(byte[] data)
    {
        try
        {
            var headerBuffer = new byte[2];
            byte[]? buff = null;

            lock (_readWriteLock)
            {
                _bulkDevice.Write(data);
                if (_bulkDevice.Read(headerBuffer) > 0)
                {
                    var length = headerBuffer.BigEndianToUshort();
                    buff = new byte[Math.Min((ushort)512, length)];
                    _bulkDevice.Read(buff);
                }
                else
                {
                    Debugger.Break();
                }
            }

            if (buff != null)
            {
                Logger.Info("Response: {Length},{Payload}",
                    headerBuffer.ByteArrayToHexString(", ", false), buff.ByteArrayToHexString(", ", false));
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and swallowed, so a debug probe never throws to its caller.
            Logger.Error(ex, "WriteRaw Error");
        }
    }

    /// <summary>
    /// Uses the device's current timeouts, which the constructor sets to 3 seconds.
    /// </summary>
    public T? Write<T>(byte cmd, params byte[] args) where T : IParseable
    {
        var readTimeout = TimeSpan.FromMilliseconds(_bulkDevice.ReadTimeout);
        var writeTimeout = TimeSpan.FromMilliseconds(_bulkDevice.WriteTimeout);
        return WriteTimed<T>(cmd, writeTimeout, readTimeout, args);
    }

    private T? WriteTimed<T>(byte cmd, TimeSpan writeTimeout, TimeSpan readTimeout, params byte[] args) where T : IParseable
    {
        // The command byte goes first, the arguments are appended after it, and the packet is
        // packaged only once all of its bytes are added.
        var packet = new BootloaderPacket(new[] { cmd });
        packet.Add(args);
        packet.Package();

        try
        {
            var data = packet.Serialize();
            lock (_readWriteLock)
            {
                var writeCount = _bulkDevice.WriteTimed(data, data.Length, writeTimeout);

                // A short write is raised as TimeoutException, which the handler below logs before
                // returning default.
                if (writeCount != packet.Count)
                {
                    throw new TimeoutException("Failed to write all data");
                }

                var response = _bulkDevice.ReadBootloaderResponse(readTimeout);
                // The reply arguments are parsed only on Success. A null reply or any other code
                // falls through to default.
                if (response?.GetReturnCode() == ReturnCode.Success)
                {
                    return response.ParseArgs<T>();
                }
            }

            return default;
        }
        catch (TimeoutException te)
        {
            Logger.Error(te, "Timeout");
            return default;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error");
            return default;
        }
    }

    public void Dispose() => _bulkDevice.Dispose();
}
