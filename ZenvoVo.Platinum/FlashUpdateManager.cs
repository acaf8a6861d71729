/*
 * Puts a device into its bootloader and writes a firmware image to it, returning the bootloader's
 * result. FlashUpdateAsync first waits for any device. A running acceptor is told through RAM
 * flags to boot into the bootloader, then rebooted and disposed, and the method waits again for a
 * bootloader to enumerate. The bootloader object is disposed after flashing even if flashing
 * throws, and the elapsed wall-clock time is logged.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Flashing;
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum.ConnectionManager;
using ZenvoVo.Platinum.Protocol;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ZenvoVo.Platinum;

public class FlashUpdateManager
{
    private static readonly ILog Logger = LogProvider.For<FlashUpdateManager>();


    public async Task<ReturnCode> FlashUpdateAsync(BinaryFile firmware, IProgressMonitor monitor, IConnectionManager connectionManager, System.Threading.CancellationToken cancellationToken)
    {
        Ensure.IsNotNull(nameof(firmware), firmware);
        Ensure.IsNotNull(nameof(connectionManager), connectionManager);

        var start = DateTime.Now;
        // A null monitor is replaced by one that discards progress, so the flashing code needs no
        // null checks.
        if (monitor == null)
            monitor = new DevNullMonitor();

        var args = await connectionManager.WaitForDevice(DeviceType.Any, cancellationToken);
        if (!args.IsBootloader)
        {
            if (args.Device is not PlatinumAcceptor platinum)
            {
                System.Diagnostics.Debugger.Break();
                return ReturnCode.EnvironmentError;
            }

            // The return codes of the flag write and the reboot are only logged. Success is judged
            // by whether a bootloader appears afterwards.
            var rc = await platinum.SetRamFlagsAsync(RamFlagTarget.Bootloader, RamFlags.None);
            Logger.Debug("reboot request result: {Result}", rc);
            rc = await platinum.Reboot();
            Logger.Debug("reboot execution result: {Result}", rc);
            platinum.Dispose();


            args = await connectionManager.WaitForDevice(DeviceType.Bootloader, cancellationToken);
        }

        if (!args.IsBootloader)
            return ReturnCode.EnvironmentError;

        if (args.Device is not PlatinumBootloader bootloader)
        {
            System.Diagnostics.Debugger.Break();
            return ReturnCode.EnvironmentError;
        }

        ReturnCode result;
        try
        {
            result = await bootloader.FlashUpdateTargetAsync(firmware, connectionManager, monitor, TimeSpan.FromSeconds(20));
        }
        finally
        {
            bootloader.Dispose();
        }

        var end = DateTime.Now;
        Logger.Debug("flash update applied in {Time}", end - start);
        return result;
    }
}
