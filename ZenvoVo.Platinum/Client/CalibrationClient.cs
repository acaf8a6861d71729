/*
 * Wraps calibration commands for one bulk device, each as a UsbApp built from the shared device,
 * the async lock, a timeout and a retry count. Profile and result reads return the app's parsed
 * value. Commands that only report success return a ReturnCode, which is
 * ReturnCode.UsbGeneralError when the app yields no response value.
 */
using System.Threading.Tasks;

using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum.Client.UsbApp;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using System;

namespace ZenvoVo.Platinum.Client
{
    internal class CalibrationClient : BaseBulkClient
    {
        private static readonly ILog Logger = LogProvider.For<CalibrationClient>();

        public CalibrationClient(IPlatinumBulkDevice device, AsyncLock asyncLock)
            : base(device, asyncLock)
        {
            Logger.Debug("Created new {Name} client: {Id}", nameof(CalibrationClient), device.DeviceId);
        }

        /// <summary>
        /// Uses a fixed five-second timeout instead of the Timeout property. Retries still come
        /// from the base class.
        /// </summary>
        public Task<CalProfile> ReadStoredCalProfile()
        {
            var timeout = TimeSpan.FromSeconds(5);
            var app = new CalGetStoredProfileApp(Device, Sync, timeout, Retries);

            return ExecuteAsync(app);
        }

        public Task<ReturnCode> CollectCalProfile(CalProfileType profileType)
        {
            var app = new CalCollectProfileApp(Device, profileType, Sync, Timeout, Retries);

            // A plain device reply yields the app's decoded result code. A missing value yields
            // UsbGeneralError, so callers get a code rather than null.
            return ExecuteUnwrappedAsync(app, ReturnCode.UsbGeneralError);
        }

        public Task<CalProfile> ReadLastCalProfile()
        {
            var app = new CalGetLastProfileApp(Device, Sync, Timeout, Retries);

            return ExecuteAsync(app);
        }

        public Task<ReturnCode> AutoCalibrate(CalibrationConfig config)
        {
            var app = new CalFullCalApp(Device, config, Sync, Timeout, Retries);

            return ExecuteUnwrappedAsync(app, ReturnCode.UsbGeneralError);
        }

        public Task<CalibrationResult> ReadCalibrationResult()
        {
            var app = new CalReadFullIni(Device, Sync, Timeout, Retries);

            return ExecuteAsync(app);
        }

        public Task<CalOasProfile> ReadOasProfile(byte gain)
        {
            var app = new CalGetOasProfileApp(Device, gain, Sync, Timeout, Retries);

            return ExecuteAsync(app);
        }

        public Task<CcsProfile> ReadCcsProfile(ConstantCurrentSources source)
        {
            var app = new CalGetCcsProfileApp(Device, source, Sync, Timeout, Retries);

            return ExecuteAsync(app);
        }

        /// <summary>
        /// The save flag is passed straight to the app. The caller sees only the returned code.
        /// </summary>
        public Task<ReturnCode> CalibrateValArray(bool save)
        {
            var app = new CalibrateValArrayApp(
                Device, save, Sync, Timeout, Retries);

            return ExecuteUnwrappedAsync(app, ReturnCode.UsbGeneralError);
        }

        public async Task<bool?> GetCalibrationStatus()
        {
            var app = new CalibrationStatusApp(Device, Sync, Timeout, Retries);

            var response = await ExecuteAsync(app);

            // The null-conditional turns a missing parsed response into null, so the result has
            // three states: true, false or unknown.
            return response?.Value;
        }

        public Task<ReturnCode> SetCalibrationEnable(bool enabled)
        {
            var app = new CalibrationControlApp(Device, enabled, Sync, Timeout, Retries);

            return ExecuteUnwrappedAsync(app, ReturnCode.UsbGeneralError);
        }
    }
}
