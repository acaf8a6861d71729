/*
 * Single-command apps for the scan module's validation and diagnostic functions. They read the
 * tach log, barcode and timing observations, metrics, result history and debug errors, and they
 * write validation data, ghost mode, motor and LED actions. Each constructor checks its inputs and
 * builds its payload up front, then queues one idle-state AppCommand whose reply is parsed into
 * the app's result type. Integers use ToBytesLe, except ToggleValLed's time, which uses ToBytesBe.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp
{
    /// <summary>
    /// Sends no payload; the tach log count comes back as a PacketedIntegerLe.
    /// </summary>
    internal class GetTachLogCountApp : ScanApp<PacketedIntegerLe>
    {
        public GetTachLogCountApp(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries) {

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.GetTachLogCount, State = ProtoState.Idle, Payload = null };
                return Execute(appCommand);
            });

        }
    }

    internal class ReadTachLogApp : ScanApp<PacketedArray<ScanTachLogEntry>>
    {
        /// <summary>
        /// readCount is encoded once with ToBytesLe as an unsigned value, and the reply is parsed
        /// as an array of ScanTachLogEntry records.
        /// </summary>
        public ReadTachLogApp(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, uint readCount) : base(device, asyncLock, timeout, retries) {

            var payload = readCount.ToBytesLe();

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.ReadTachLog, State = ProtoState.Idle, Payload = payload }; ;
                return Execute(appCommand);
            });

        }
    }

    internal class ReadBarcodeValData : ScanApp<BarcodeValObservation>
    {
        public ReadBarcodeValData(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, BarcodeValObservation.Which which) : base(device, asyncLock, timeout, retries) {

            // The payload is a single byte holding the numeric value of which, so the device picks
            // the observation set from that number.
            var payload = new byte[] { (byte)which };

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.ReadBarcodeValData, State = ProtoState.Idle, Payload = payload }; ;
                return Execute(appCommand);
            });

        }
    }

    internal class ReadTachLogEpoch : ScanApp<PacketedU64Le>
    {
        /// <summary>
        /// Sends no payload and parses the epoch reply as an unsigned 64-bit value.
        /// </summary>
        public ReadTachLogEpoch(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries) {

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.ReadTachLogEpoch, State = ProtoState.Idle, Payload = null };
                return Execute(appCommand);
            });

        }
    }

    internal class ReadScanMetrics : ScanApp<ScanMetrics>
    {
        /// <summary>
        /// Sends no payload; the whole reply payload is parsed into one ScanMetrics.
        /// </summary>
        public ReadScanMetrics(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries) {

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.ReadScanMetrics, State = ProtoState.Idle, Payload = null };
                return Execute(appCommand);
            });

        }
    }

    internal class ReadBarcodeTimeData : ScanApp<BarcodeTimeObservation>
    {
        /// <summary>
        /// Sends no payload and parses the reply as a BarcodeTimeObservation.
        /// </summary>
        public ReadBarcodeTimeData(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries) {

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.ReadBarcodeTimeData, State = ProtoState.Idle, Payload = null };
                return Execute(appCommand);
            });

        }
    }

    internal class SetValidationData : ScanApp<ServerResponse>
    {
        public SetValidationData(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, SensorName sensorName, Wavelength wavelength, ushort[] data) : base(device, asyncLock, timeout, retries)
        {
            // Null or any length other than 96 throws before a payload exists, so no command is
            // queued for bad input.
            if (data == null || data.Length != 96)
            {
                throw new ArgumentException("Data must be 96 elements long", nameof(data));
            }

            // 4095 is the largest 12-bit value, so any sample of 4096 or more is rejected.
            if(data.Any(value => value > 4095))
            {
                throw new ArgumentException("Data values must be 12 bit ADC values", nameof(data));
            }

            // The payload is the sensor byte, then the wavelength byte, then the 96 samples in
            // order at two bytes each, 194 bytes in all.
            var payload = new byte[] { (byte)sensorName, (byte)wavelength };

            payload = payload.Concat(data.SelectMany(x => x.ToBytesLe())).ToArray();


            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.SetValidationData, State = ProtoState.Idle, Payload = payload }; ;
                return Execute(appCommand);
            });

        }
    }

    internal class SetBarcodeValidationData : ScanApp<ServerResponse>
    {
        public SetBarcodeValidationData(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, BarcodeValObservation.Which which, ushort[] data)
            : base(device, asyncLock, timeout, retries) {

            // This uses the same 96-sample rule as SetValidationData but has no 12-bit range
            // check, so any ushort up to 65535 is sent.
            if (data == null || data.Length != 96) {
                throw new ArgumentException("Data must be 96 elements long", nameof(data));
            }

            // Only Normal maps to 0; every other Which value becomes 1, whatever its number. With
            // 96 two-byte samples the payload is 193 bytes.
            var payload = new byte[] { (byte)(which == BarcodeValObservation.Which.Normal ? 0 : 1) };

            payload = payload.Concat(data.SelectMany(x => x.ToBytesLe())).ToArray();

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.SetBarcodeValidationData, State = ProtoState.Idle, Payload = payload }; ;
                return Execute(appCommand);
            });
        }
    }



    internal class MockScan : ScanApp<ServerResponse>
    {
        public MockScan(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, int length) : base(device, asyncLock, timeout, retries) {

            // In an unchecked context the cast keeps the low byte, so a length of 300 is sent as
            // 44 and -1 as 255.
            var payload = new byte[] { (byte)length };

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.MockScan, State = ProtoState.Idle, Payload = payload };
                return Execute(appCommand);
            });

        }
    }

    internal class GetValidationDebugErrorLog : ScanApp<ErrorDetail>
    {
        /// <summary>
        /// Sends no payload and parses the reply as an ErrorDetail.
        /// </summary>
        public GetValidationDebugErrorLog(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries) {

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.GetValidationDebugErrorLog, State = ProtoState.Idle, Payload = null };
                return Execute(appCommand);
            });

        }
    }




    internal class GetTpackClassCount : ScanApp<PacketedByte>
    {
        /// <summary>
        /// The class count comes back as a single byte, so it is at most 255.
        /// </summary>
        public GetTpackClassCount(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries) {

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.GetTpackClassCount, State = ProtoState.Idle, Payload = null };
                return Execute(appCommand);
            });

        }
    }


    internal class GetResultHistoryCount : ScanApp<PacketedByte>
    {
        /// <summary>
        /// The history count comes back as a single byte.
        /// </summary>
        public GetResultHistoryCount(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries) {

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.GetResultHistoryCount, State = ProtoState.Idle, Payload = null };
                return Execute(appCommand);
            });

        }
    }

    internal class GetResultHistory : ScanApp<ClfResult> {
        public GetResultHistory(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, byte index) : base(device, asyncLock, timeout, retries) {

            // The index is sent as one byte exactly as given, and the reply is parsed as a
            // ClfResult.
            var payload = new byte[] { index };

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.GetResultHistory, State = ProtoState.Idle, Payload = payload };
                return Execute(appCommand);
            });

        }
    }




    internal class SetGhostMode : ScanApp<ServerResponse>
    {
        public SetGhostMode(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, GhostModeConfiguration ghostMode) : base(device, asyncLock, timeout, retries) {

            // The configuration is serialized once, at construction. Later changes to ghostMode do
            // not reach this command, unlike SensorMonitorApp, which serializes when the command
            // runs.
            var payload = ghostMode.Serialize();

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.SetGhostMode, State = ProtoState.Idle, Payload = payload };
                return Execute(appCommand);
            });

        }
    }

    internal class CycleStackerMotor : ScanApp<PacketedIntegerLe> {
        /// <summary>
        /// Sends no payload; the reply is parsed as an integer.
        /// </summary>
        public CycleStackerMotor(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries) {

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.CycleStackerMotor, State = ProtoState.Idle, Payload = null };
                return Execute(appCommand);
            });

        }
    }


    internal class ToggleValLed : ScanApp<ServerResponse>
    {
        public ToggleValLed(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, short time, byte[] leds) : base(device, asyncLock, timeout, retries) {

            // time is sent first as two big-endian bytes, followed by the leds bytes unchanged.
            // For example, time 500 (0x01F4) with leds {1, 2} gives 01 F4 01 02.
            var timeBytes = time.ToBytesBe();

            // leds must not be null, because Concat throws on a null sequence, and that happens in
            // the constructor before any command is queued.
            var payload = timeBytes.Concat(leds).ToArray();

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.ToggleValId, State = ProtoState.Idle, Payload = payload };
                return Execute(appCommand);
            });

        }
    }
}
