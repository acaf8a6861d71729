// Stand-in for the bill acceptor itself, which these machines lack: a plain simulated device on
// the simulated USB bus. It has two bulk interfaces sharing one bus path, 0 for requests and
// replies and 1 for events. It decodes each request frame of the application protocol
//   [payload length u16][api version u16 = 1][module u16][state u16][app id u16][payload]
// (states 1 Open, 2 Idle, 3 Terminate, 4 Ping; all little-endian) and answers with a reply frame
//   [ack 0xAA, or 0xAC on failure][payload type][message code u16][payload length u16][payload].
// What the library writes is kept and given back on the matching read; what the device reports by
// itself comes from the data file SimulatedAcceptor.txt. Behaviour of its own:
// - Configuration (Cfg 2) and firmware (Cfg 5) uploads announce their length (u32 big-endian) and
//   then arrive as raw chunks, each acknowledged; a configuration must be 264 to 32767 bytes and
//   start with its revision and its own length, else InvalidConfigSize.
// - Data collection (Scan 1) needs data collection enabled (Scan 5) and a scanned bill: a forced
//   insert (Scan 6) scans one in ScanTime. A request waits up to MaxScanWait for the scan and then
//   answers Timeout. Validation data (Scan 15) replaces the samples of its sensor and wavelength.
// - The CLI unlock (Cfg 11) knows no code: it refuses every one.
// - Reboot (Cfg 8) takes effect when its session ends: the device leaves the bus and comes back
//   after BootTime with new interface indices, as the bootloader (SimulatedBootloader.cs) when the
//   RAM flags (Cfg 6, cleared by Cfg 7) name the bootloader as target, else as the acceptor. RAM
//   flags, the last collected profile and the sensor monitor last until then.
// - Events go out on interface 1 as reply frames with ack 0xAB and the payload
//   [publisher u16][event id u16][data], only when asked for: a full calibration (Cal 4) publishes
//   calibration started, awaiting paper, paper inserted, calibration completed and, when it is to
//   be saved, save completed; a profile collection (Cal 0xB) publishes profile data ready; an
//   enabled sensor monitor (Scan 7) publishes a SensorMon event with the samples of its target
//   every sample period until it is disabled.
using System.Buffers.Binary;
using System.Text;
using ZenvoVo.Core;

namespace ZenvoVo.IO;

internal partial class SimulatedAcceptor
{
    private const ushort Cfg = 0x0E00, Cal = 0x1100, Scan = 0x0900, Err = 0x0400, SysLog = 0x0300, Tel = 0x0F00, Ping = 0x0B00;
    private const string DeviceName = "PLATINUM:1-1.4:USB#VID_16D0&PID_0E9B#6&2F1A0C&0&1";
    private const byte BootloaderTarget = 33;
    private const ushort CalStarted = 0x1100, AwaitingPaper = 0x1103, PaperInserted = 0x1104, CalCompleted = 0x1108,
        CalSaved = 0x1109, ProfileReady = 0x110C, SensorMon = 0x2400, SensorSample = 0x2401;
    private static readonly TimeSpan ScanTime = TimeSpan.FromMilliseconds(600);
    private static readonly TimeSpan MaxScanWait = TimeSpan.FromMilliseconds(300);
    private static readonly TimeSpan BootTime = TimeSpan.FromMilliseconds(150);

    private readonly DeviceData _data = new(Path.Combine(AppContext.BaseDirectory, DeviceData.FileName));
    private readonly object _sync = new();
    private readonly string _usbSerial;
    private readonly byte[] _firmwareInfo;
    private byte[] _serialNumber, _configuration, _billDisableList, _valProfile, _lastProfile;
    private readonly byte[][] _samples, _telemetry;
    private readonly Dictionary<int, byte[]> _entitlements = [];
    private bool _calibrated;
    private byte _ramFlagTarget;

    // Per boot
    private UsbInterface _stream, _events;
    private ushort _openModule;
    private List<byte> _upload;
    private int _uploadLength;
    private bool _uploadIsConfiguration, _rebootPending, _dataCollection;
    private DateTime? _scanDone;
    private CancellationTokenSource _sensorMonitor = new();
    private int _logOffset;

    public SimulatedAcceptor()
    {
        _serialNumber = _data["serial-number"];
        _usbSerial = Encoding.ASCII.GetString(_serialNumber);
        _firmwareInfo = _data["firmware-info"];
        _configuration = _data["configuration"];
        _billDisableList = _data["bill-disable-list"];
        _valProfile = _data["val-profile"];
        _calibrated = _data["calibrated"][0] == 1;
        _samples = [.. _data.All("scan-samples")];
        _telemetry = [_data["telemetry-header"], _data["telemetry-counters"], _data["telemetry-acceptance"],
            _data["telemetry-rest"], _data["telemetry-meta"]];
    }

    /// <summary>
    /// Starts the application with fresh interfaces; RAM flags and sessions do not survive it.
    /// </summary>
    public UsbInterface[] Boot()
    {
        lock (_sync)
        {
            (_openModule, _upload, _rebootPending, _dataCollection, _scanDone) = (0, null, false, false, null);
            (_ramFlagTarget, _lastProfile) = (0, null);
            _sensorMonitor.Cancel();
            _stream = new UsbInterface(UsbBus.NextIndex(), 0, DeviceName, "Platinum", _usbSerial) { HostWrote = OnRequest };
            _events = new UsbInterface(UsbBus.NextIndex(), 1, DeviceName, "Platinum", _usbSerial);
            return [_stream, _events];
        }
    }

    private void OnRequest(byte[] data)
    {
        lock (_sync)
        {
            if (_upload != null)
            {
                Receive(data);
                return;
            }

            if (data.Length < 10)
            {
                Reply(MessageCodes.InvalidParameter);
                return;
            }

            var length = BinaryPrimitives.ReadUInt16LittleEndian(data);
            var module = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(4));
            var state = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(6));
            var appId = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(8));
            var payload = data[10..];
            if (length != payload.Length || BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(2)) != 1)
            {
                Reply(MessageCodes.InvalidParameter);
                return;
            }

            switch (state)
            {
                case 1 when module is Cfg or Cal or Scan or Err or SysLog or Tel or Ping:
                    _openModule = module;
                    Reply(MessageCodes.Ack);
                    break;
                case 1:
                    Reply(MessageCodes.InvalidModule);
                    break;
                case 3:
                    _openModule = 0;
                    Reply(MessageCodes.Ack);
                    if (_rebootPending) _ = Task.Run(() => RestartAsync(_ramFlagTarget == BootloaderTarget, _stream, _events));
                    break;
                case 2 or 4 when module != _openModule:
                    Reply(MessageCodes.InvalidClientState);
                    break;
                case 4 when module == Ping:
                    Reply(MessageCodes.Ack, _firmwareInfo);
                    break;
                case 2:
                    var (code, answer) = module switch
                    {
                        Cfg => Configuration(appId, payload),
                        Cal => Calibration(appId, payload),
                        Scan => Scanner(appId, payload),
                        Err => Errors(appId, payload),
                        SysLog => Log(appId, payload),
                        Tel => Telemetry(appId),
                        _ => Fail(MessageCodes.UnexpectedCommand)
                    };
                    Reply(code, answer);
                    break;
                default:
                    Reply(MessageCodes.UnexpectedCommand);
                    break;
            }
        }
    }

    private (MessageCodes, byte[]) Configuration(ushort appId, byte[] payload)
    {
        var slots = _data.All("slot");
        switch (appId)
        {
            case 1: return Ok(_configuration);
            case 2 or 5:
                var length = payload.Length == 4 ? (int)BinaryPrimitives.ReadUInt32BigEndian(payload) : 0;
                if (appId == 2 ? length is < 264 or > short.MaxValue : length == 0)
                    return Fail(MessageCodes.InvalidConfigSize);
                (_upload, _uploadLength, _uploadIsConfiguration) = ([], length, appId == 2);
                return Ok();
            case 3: return Ok(_serialNumber);
            case 4 when payload.Length is > 0 and <= 9:
                _serialNumber = payload;
                return Ok();
            case 6 when payload.Length == 5:
                _ramFlagTarget = payload[0];
                return Ok();
            case 7:
                _ramFlagTarget = 0;
                return Ok();
            case 8:
                _rebootPending = true;
                return Ok();
            case 9: return Ok(_data["table-info"]);
            case 10: return Ok(_data["hardware-info"]);
            case 11: return Fail(MessageCodes.Fault);
            case 12: return Ok(_data["default-configuration"]);
            case 13: return Ok(_data["bill-names"]);
            case 14: return Ok(_data["bootloader-revision"]);
            case 15: return Ok(_billDisableList);
            case 16 when payload.Length >= 72 && payload.Length % 3 == 0:
                _billDisableList = payload;
                return Ok();
            case 17:
                var slot = slots.FirstOrDefault(s => payload.Length == 2 && s[0] == payload[0] && s[1] == payload[1]);
                return slot == null ? Fail(MessageCodes.InvalidParameter) : Ok(slot[2..]);
            case 18: return Ok([(byte)slots.Count]);
            case 19 or 20 when payload.Length == 1 && payload[0] < slots.Count:
                return Ok(appId == 19 ? slots[payload[0]][2..] : slots[payload[0]][..2]);
            case 21 or 23 when payload.Length == 4:
                var type = BinaryPrimitives.ReadInt32LittleEndian(payload);
                if (!_entitlements.TryGetValue(type, out var entitlement)) return Fail(MessageCodes.InvalidParameter);
                if (appId == 23) _entitlements.Remove(type);
                return appId == 21 ? Ok(entitlement) : Ok();
            case 22 when payload.Length >= 44:
                _entitlements[BinaryPrimitives.ReadInt32LittleEndian(payload.AsSpan(32))] = payload;
                return Ok();
            case 24 when payload.Length == 3: return Ok();
            case >= 1 and <= 24: return Fail(MessageCodes.InvalidParameter);
            default: return Fail(MessageCodes.UnexpectedCommand);
        }
    }

    private (MessageCodes, byte[]) Calibration(ushort appId, byte[] payload)
    {
        switch (appId)
        {
            case 1 or 0xC when payload.Length == 8:
                var profile = appId == 1 ? _data["cal-profile"] : _lastProfile;
                var offset = BinaryPrimitives.ReadInt32LittleEndian(payload);
                var size = BinaryPrimitives.ReadInt32LittleEndian(payload.AsSpan(4));
                if (profile == null) return Fail(MessageCodes.InvalidClientState);
                return offset < 0 || size < 0 || offset + size > profile.Length
                    ? Fail(MessageCodes.InvalidParameter)
                    : Ok(profile.AsSpan(offset, size).ToArray());
            case 4 when payload.Length == 1:
                Publish(Cal, payload[0] == 1
                    ? [CalStarted, AwaitingPaper, PaperInserted, CalCompleted, CalSaved]
                    : [CalStarted, AwaitingPaper, PaperInserted, CalCompleted]);
                return Ok();
            case 5: return Ok(_data["cal-report"]);
            case 6 when payload.Length == 1: return Ok(_data["oas-profile"]);
            case 7 when payload.Length == 1 && payload[0] < 2: return Ok(_data.All("ccs-profile")[payload[0]]);
            case 8: return Ok(_valProfile);
            case 9 when payload.Length == 30:
                _valProfile = payload;
                return Ok();
            case 0xA when payload.Length == 1: return Ok();
            case 0xB when payload.Length == 1 && payload[0] < 3:
                // The collected profile is the device's profile under the magic of the asked type.
                _lastProfile = [.. _data["cal-profile-magic"].AsSpan(payload[0] * 4, 4), .. _data["cal-profile"][4..]];
                Publish(Cal, [ProfileReady]);
                return Ok();
            case 0xD: return Ok([(byte)(_calibrated ? 1 : 0)]);
            case 0xE when payload.Length == 1:
                _calibrated = payload[0] == 1;
                return Ok();
            case 1 or (>= 4 and <= 0xE): return Fail(MessageCodes.InvalidParameter);
            default: return Fail(MessageCodes.UnexpectedCommand);
        }
    }

    private (MessageCodes, byte[]) Scanner(ushort appId, byte[] payload)
    {
        var tachLog = _data.All("tach-log");
        var history = _data.All("result-history");
        switch (appId)
        {
            case 1 when payload.Length == 2 && payload[0] < 5 && payload[1] < 3:
                if (!_dataCollection) return Fail(MessageCodes.InvalidClientState);
                var left = (_scanDone ?? DateTime.MaxValue) - DateTime.UtcNow;
                if (left > MaxScanWait)
                {
                    Thread.Sleep(MaxScanWait);
                    return Fail(MessageCodes.Timeout);
                }
                if (left > TimeSpan.Zero) Thread.Sleep(left);
                return Ok(_samples[payload[0] * 3 + payload[1]]);
            case 4: return Ok(_data["barcode-time"]);
            case 5 when payload.Length == 3:
                (_dataCollection, _scanDone) = (payload[0] == 1, null);
                return Ok();
            case 6 when _dataCollection:
                _scanDone = DateTime.UtcNow + ScanTime;
                return Ok();
            case 6: return Fail(MessageCodes.InvalidClientState);
            case 7 when payload.Length == 8 && payload[1] < 7:
                _sensorMonitor.Cancel();
                _sensorMonitor = new CancellationTokenSource();
                if (payload[0] == 1)
                    _ = MonitorAsync(_data.All("sensor-samples")[payload[1]],
                        TimeSpan.FromMilliseconds(Math.Max(50, BinaryPrimitives.ReadInt32LittleEndian(payload.AsSpan(4)))), _sensorMonitor.Token);
                return Ok();
            case 8 when payload.Length == 1: return Ok();
            case 9 when payload.Length == 2: return Ok(((uint)BinaryPrimitives.ReadUInt16LittleEndian(payload)).ToBytesLe());
            case 10: return Ok(((uint)tachLog.Count).ToBytesLe());
            case 11 when payload.Length == 4:
                return Ok([.. tachLog.Take((int)Math.Min(BinaryPrimitives.ReadUInt32LittleEndian(payload), int.MaxValue)).SelectMany(e => e)]);
            case 12 when payload.Length == 1 && payload[0] < 2: return Ok(_data.All("barcode-val")[payload[0]]);
            case 13: return Ok(_data["tach-epoch"]);
            case 14: return Ok(_data["scan-metrics"]);
            case 15 when payload.Length == 194 && payload[0] < 5 && payload[1] < 3:
                _samples[payload[0] * 3 + payload[1]] = payload[2..];
                return Ok();
            case 16 when payload.Length == 193: return Ok();
            case 17 when payload.Length == 1: return Ok();
            case 18: return Ok(_data["error-detail"]);
            case 19: return Ok(_data["tpack-class-count"]);
            case 20: return Ok([(byte)history.Count]);
            case 21 when payload.Length == 1 && payload[0] < history.Count: return Ok(history[payload[0]]);
            case 22 when payload.Length == 13: return Ok();
            case 23: return Ok(_data["stacker-cycle"]);
            case 24 when payload.Length > 2: return Ok();
            case 1 or (>= 4 and <= 24): return Fail(MessageCodes.InvalidParameter);
            default: return Fail(MessageCodes.UnexpectedCommand);
        }
    }

    private (MessageCodes, byte[]) Errors(ushort appId, byte[] payload)
    {
        var reports = _data.All("error");
        if (appId == 1) return Ok(((ushort)reports.Count).ToBytesLe());
        if (appId != 2) return Fail(MessageCodes.UnexpectedCommand);
        var index = payload.Length == 2 ? BinaryPrimitives.ReadUInt16LittleEndian(payload) : int.MaxValue;
        return index < reports.Count ? Ok(reports[index]) : Fail(MessageCodes.InvalidParameter);
    }

    /// <summary>SysLog 1 gives the size of the log and starts reading it; SysLog 2 reads on.</summary>
    private (MessageCodes, byte[]) Log(ushort appId, byte[] payload)
    {
        var log = _data["log"];
        switch (appId)
        {
            case 1:
                _logOffset = 0;
                return Ok(((uint)log.Length).ToBytesLe());
            case 2 when payload.Length == 4:
                var chunk = log.Skip(_logOffset).Take((int)Math.Min(BinaryPrimitives.ReadUInt32LittleEndian(payload), 512)).ToArray();
                _logOffset += chunk.Length;
                return Ok(chunk);
            default: return Fail(appId == 2 ? MessageCodes.InvalidParameter : MessageCodes.UnexpectedCommand);
        }
    }

    /// <summary>
    /// The report is header, counters, acceptance data, the rest and the metadata text. Clearing
    /// zeroes the acceptance data, erasing every part but the header and the metadata.
    /// </summary>
    private (MessageCodes, byte[]) Telemetry(ushort appId)
    {
        switch (appId)
        {
            case 1: return Ok([.. _telemetry.SelectMany(part => part)]);
            case 2:
                Array.Clear(_telemetry[2]);
                return Ok();
            case 3:
                foreach (var part in _telemetry[1..4]) Array.Clear(part);
                return Ok();
            default: return Fail(MessageCodes.UnexpectedCommand);
        }
    }

    /// <summary>One raw chunk of an upload; the whole is checked with the last one.</summary>
    private void Receive(byte[] chunk)
    {
        _upload.AddRange(chunk);
        if (_upload.Count < _uploadLength)
        {
            Reply(MessageCodes.Ack);
            return;
        }

        var image = _upload.ToArray();
        _upload = null;
        if (!_uploadIsConfiguration)
            Reply(MessageCodes.Ack);
        else if (image.Length != _uploadLength || BinaryPrimitives.ReadInt32LittleEndian(image) < 7 ||
                 BinaryPrimitives.ReadInt32LittleEndian(image.AsSpan(4)) != image.Length)
            Reply(MessageCodes.InvalidConfigSize);
        else
        {
            _configuration = image;
            Reply(MessageCodes.Ack);
        }
    }

    /// <summary>
    /// The device goes once the host has its last reply and comes back as asked.
    /// </summary>
    private async Task RestartAsync(bool toBootloader, params UsbInterface[] present)
    {
        // The reply to the request that asked for the restart is sent under _sync, after this task
        // was started: check under the lock, so the reply is out before "drained" can be true.
        for (var wait = 0; wait < 100; wait++)
        {
            lock (_sync)
                if (present[0].Drained) break;
            await Task.Delay(10);
        }
        UsbBus.Unplug(present);
        await Task.Delay(BootTime);
        UsbBus.Plug(toBootloader ? BootBootloader() : Boot());
    }

    /// <summary>Sends the events one after another, as the device goes through its steps.</summary>
    private void Publish(ushort publisher, ushort[] eventIds)
    {
        var events = _events;
        _ = Task.Run(async () =>
        {
            foreach (var eventId in eventIds)
            {
                await Task.Delay(100);
                SendEvent(events, publisher, eventId);
            }
        });
    }

    private async Task MonitorAsync(byte[] samples, TimeSpan period, CancellationToken stop)
    {
        var events = _events;
        while (!stop.IsCancellationRequested)
        {
            SendEvent(events, SensorMon, SensorSample, samples);
            await Task.Delay(period);
        }
    }

    private static void SendEvent(UsbInterface events, ushort publisher, ushort eventId, byte[] data = null)
    {
        byte[] payload = [.. publisher.ToBytesLe(), .. eventId.ToBytesLe(), .. data ?? []];
        events.Send([0xAB, 1, 0, 0, .. ((ushort)payload.Length).ToBytesLe(), .. payload]);
    }

    private static (MessageCodes, byte[]) Ok(byte[] payload = null) => (MessageCodes.Ack, payload ?? []);

    private static (MessageCodes, byte[]) Fail(MessageCodes code) => (code, []);

    private void Reply(MessageCodes code, byte[] payload = null)
    {
        payload ??= [];
        byte[] header = [code == MessageCodes.Ack ? (byte)0xAA : (byte)0xAC, (byte)(payload.Length > 0 ? 1 : 0), 0, 0, 0, 0];
        BinaryPrimitives.WriteUInt16LittleEndian(header.AsSpan(2), (ushort)code);
        BinaryPrimitives.WriteUInt16LittleEndian(header.AsSpan(4), (ushort)payload.Length);
        _stream.Send([.. header, .. payload]);
    }
}
