using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.ConnectionManager;

namespace PlatinumTools.Core;

/// <summary>
/// Lets one flash update run at a time. While it runs, device notifications are dropped, polling
/// pauses and a manual disconnect is refused.
/// </summary>
public sealed class ExclusiveFlashUpdate
{
    static readonly ILog Log = LogProvider.For<ExclusiveFlashUpdate>();

    public static ExclusiveFlashUpdate Instance { get; } = new ExclusiveFlashUpdate();

    private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

    private ExclusiveFlashUpdate()
    {
    }

    public bool IsLocked => _lock.CurrentCount == 0;

    /// <summary>
    /// A flash requested while another runs returns Busy without starting; the lock is released
    /// however the flash ends.
    /// </summary>
    public async Task<ReturnCode> FlashUpdateAsync(IPlatinumAcceptor device, BinaryFile firmware,
        IConnectionManager connectionManager, IProgressMonitor monitor, TimeSpan timeout)
    {
        if (!await _lock.WaitAsync(TimeSpan.Zero))
        {
            Log.Warn("A flash update is already running");
            return ReturnCode.Busy;
        }

        try
        {
            return await device.FlashUpdateTargetAsync(firmware, connectionManager, monitor, timeout);
        }
        finally
        {
            _lock.Release();
        }
    }
}
