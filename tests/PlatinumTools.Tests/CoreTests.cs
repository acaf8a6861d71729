using System.Collections.Concurrent;
using PlatinumTools.Core;
using PlatinumTools.Core.Events;
using ZenvoVo.Core;
using ZenvoVo.Core.Flashing;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.ConnectionManager;
using ZenvoVo.Platinum.Protocol;

namespace PlatinumTools.Tests;

/// <summary>
/// The tool's event hub, the flash lock that silences device notifications, and the timers.
/// The hub and the lock are process-wide, so these tests share one class and run in turn.
/// </summary>
public class CoreTests
{
    [Fact]
    public void SubscribersReceiveEventsInOrderAndAThrowingOneDoesNotStopTheOthers()
    {
        var throwing = new Recorder<Numbered> { Throws = true };
        var recorder = new Recorder<Numbered>();
        PubSubManager.Instance.Subscribe(throwing);
        PubSubManager.Instance.Subscribe(recorder);

        foreach (var n in new[] { 1, 2, 3 })
            PubSubManager.Instance.Notify(new Numbered(n));

        Assert.Equal([1, 2, 3], recorder.Take(3).Select(e => e.N));
        Assert.Equal([1, 2, 3], throwing.Take(3).Select(e => e.N));
    }

    [Theory]
    [InlineData(BufferedRuleType.KeepFirst, 1)]
    [InlineData(BufferedRuleType.KeepLast, 3)]
    public async Task DebounceDeliversOnceKeepingTheFirstOrTheLast(BufferedRuleType rule, int kept)
    {
        var recorder = new Recorder<Numbered>();
        PubSubManager.Instance.Subscribe(recorder);

        var period = PubSubManager.Instance.DebouncedNotify(new Numbered(1), TimeSpan.FromMilliseconds(200), rule);
        await PubSubManager.Instance.DebouncedNotify(new Numbered(2), TimeSpan.FromMilliseconds(200), rule);
        await PubSubManager.Instance.DebouncedNotify(new Numbered(3), TimeSpan.FromMilliseconds(200), rule);
        await period;
        PubSubManager.Instance.Notify(new Numbered(99));

        Assert.Equal([kept, 99], recorder.Take(2).Select(e => e.N));
    }

    [Fact]
    public async Task PeriodicActionRunsItsCountAndStopsWhenCancelled()
    {
        var runs = 0;
        await PeriodicAction.Execute(() => runs++, TimeSpan.FromMilliseconds(10), 3);
        Assert.Equal(3, runs);

        using var cts = new CancellationTokenSource();
        var ticks = 0;
        await PeriodicAction.Execute(() => { if (++ticks == 2) cts.Cancel(); }, TimeSpan.FromMilliseconds(10),
            cancellationToken: cts.Token).WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(2, ticks);
    }

    private sealed class Numbered(int n) : EventData
    {
        public int N { get; } = n;
    }

    internal sealed class Recorder<T> : ISubscriber<T> where T : EventData
    {
        private readonly BlockingCollection<T> _received = new();
        public bool Throws { get; init; }

        public void Receive(T eventData)
        {
            _received.Add(eventData);
            if (Throws)
                throw new InvalidOperationException("subscriber failed");
        }

        public List<T> Take(int count) => Enumerable.Range(0, count)
            .Select(_ => _received.TryTake(out var e, TimeSpan.FromSeconds(5)) ? e : throw new TimeoutException())
            .ToList();
    }
}

/// <summary>
/// The flash lock around a flash of the simulated acceptor: held while it runs, so a second flash
/// and device notifications are refused, and released however the flash ends.
/// </summary>
[Collection("Simulated acceptor")]
public class FlashLockTests : IDisposable
{
    private readonly ConnectionManager _connectionManager;

    public FlashLockTests()
    {
        Library.Init();
        _connectionManager = new ConnectionManager();
    }

    public void Dispose() => _connectionManager.Dispose();

    private async Task<IPlatinumAcceptor> AcceptorAsync()
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        return (await _connectionManager.WaitForDevice(DeviceType.Acceptor, timeout.Token)).Device;
    }

    private Task<ReturnCode> Flash(IPlatinumAcceptor acceptor, bool intact) =>
        ExclusiveFlashUpdate.Instance.FlashUpdateAsync(acceptor, AcceptorTests.Image(new Revlev(0, 122, 20), intact),
            _connectionManager, new DevNullMonitor(), TimeSpan.FromSeconds(30));

    [Fact]
    public async Task FlashHoldsTheLockAndDropsDeviceNotificationsUntilItSucceeds()
    {
        var recorder = new CoreTests.Recorder<DeviceNotificationEvent>();
        PubSubManager.Instance.Subscribe(recorder);

        var acceptor = await AcceptorAsync();
        var flash = Flash(acceptor, intact: true);
        Assert.True(ExclusiveFlashUpdate.Instance.IsLocked);
        Assert.Equal(ReturnCode.Busy, await Flash(acceptor, intact: true));
        PubSubManager.Instance.Notify(new DeviceNotificationEvent(DeviceEventType.Attached, "PT1", "usb1"));
        Assert.Equal(ReturnCode.Success, await flash);
        Assert.False(ExclusiveFlashUpdate.Instance.IsLocked);
        PubSubManager.Instance.Notify(new DeviceNotificationEvent(DeviceEventType.Detached, "PT1", "usb1"));

        Assert.Equal(DeviceEventType.Detached, recorder.Take(1).Single().EventType);
        PubSubManager.Instance.Unsubscribe(recorder);
    }

    [Fact]
    public async Task RefusedFlashReleasesTheLock()
    {
        Assert.Equal(ReturnCode.Error, await Flash(await AcceptorAsync(), intact: false));
        Assert.False(ExclusiveFlashUpdate.Instance.IsLocked);

        // The refused image leaves the bootloader; booting it brings the acceptor back.
        using var manager = new ConnectionManager();
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var bootloader = (PlatinumBootloader)(await manager.WaitForDevice(DeviceType.Bootloader, timeout.Token)).Device;
        Assert.Equal(ReturnCode.Success, bootloader.BootToTarget(BootTarget.App));
    }
}
