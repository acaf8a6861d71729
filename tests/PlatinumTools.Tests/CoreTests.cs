using System.Collections.Concurrent;
using System.Reflection;
using PlatinumTools.Core;
using PlatinumTools.Core.Events;
using ZenvoVo.Core;
using ZenvoVo.Core.Flashing;
using ZenvoVo.Platinum;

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
    public async Task DeviceNotificationIsDroppedWhileAFlashRunsAndDeliveredAfter()
    {
        var recorder = new Recorder<DeviceNotificationEvent>();
        PubSubManager.Instance.Subscribe(recorder);
        var flashing = new TaskCompletionSource<ReturnCode>();

        var flash = Flash(FlashingAcceptor.Create(() => flashing.Task));
        PubSubManager.Instance.Notify(new DeviceNotificationEvent(DeviceEventType.Attached, "PT1", "usb1"));
        flashing.SetResult(ReturnCode.Success);
        await flash;
        PubSubManager.Instance.Notify(new DeviceNotificationEvent(DeviceEventType.Detached, "PT1", "usb1"));

        Assert.Equal(DeviceEventType.Detached, recorder.Take(1).Single().EventType);
    }

    [Fact]
    public async Task FlashHoldsTheLockUntilItSucceedsOrFailsAndRefusesASecondFlash()
    {
        var flashing = new TaskCompletionSource<ReturnCode>();
        var device = FlashingAcceptor.Create(() => flashing.Task);

        var flash = Flash(device);
        Assert.True(ExclusiveFlashUpdate.Instance.IsLocked);
        Assert.Equal(ReturnCode.Busy, await Flash(device));
        flashing.SetResult(ReturnCode.Success);
        Assert.Equal(ReturnCode.Success, await flash);
        Assert.False(ExclusiveFlashUpdate.Instance.IsLocked);
        Assert.Equal(1, ((FlashingAcceptor)(object)device).Flashes);

        var failing = FlashingAcceptor.Create(() => throw new TimeoutException());
        await Assert.ThrowsAsync<TimeoutException>(() => Flash(failing));
        Assert.False(ExclusiveFlashUpdate.Instance.IsLocked);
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

    private static Task<ReturnCode> Flash(IPlatinumAcceptor device) =>
        ExclusiveFlashUpdate.Instance.FlashUpdateAsync(device, BinaryFile.From([1, 2, 3]), null,
            new DevNullMonitor(), TimeSpan.FromSeconds(5));

    private sealed class Numbered(int n) : EventData
    {
        public int N { get; } = n;
    }

    private sealed class Recorder<T> : ISubscriber<T> where T : EventData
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

    /// <summary>
    /// An acceptor whose flash the test controls.
    /// TODO: switch to the simulated acceptor and bootloader once they are on this branch.
    /// </summary>
    public class FlashingAcceptor : DispatchProxy
    {
        private Func<Task<ReturnCode>> _flash;
        public int Flashes { get; private set; }

        public static IPlatinumAcceptor Create(Func<Task<ReturnCode>> flash)
        {
            var device = DispatchProxy.Create<IPlatinumAcceptor, FlashingAcceptor>();
            ((FlashingAcceptor)(object)device)._flash = flash;
            return device;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Assert.Equal(nameof(IPlatinumAcceptor.FlashUpdateTargetAsync), method.Name);
            Flashes++;
            return _flash();
        }
    }
}
