using System.Collections.Concurrent;
using PlatinumTools.Core;
using PlatinumTools.Core.Events;

namespace PlatinumTools.Tests;

/// <summary>
/// The tool's event hub and the timers. The hub is process-wide, so these tests share one class
/// and run in turn.
/// </summary>
public class CoreTests
{
    /// <summary>
    /// The throwing subscriber is subscribed first, so the recorder getting every event shows that
    /// a throw in one subscriber does not stop delivery to the next.
    /// </summary>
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
        // Receive records the event before it throws, so the failing subscriber still sees all
        // three, in order.
        Assert.Equal([1, 2, 3], throwing.Take(3).Select(e => e.N));
    }

    /// <summary>
    /// Of three notifications in one period, KeepFirst delivers 1 and KeepLast delivers 3.
    /// </summary>
    [Theory]
    [InlineData(BufferedRuleType.KeepFirst, 1)]
    [InlineData(BufferedRuleType.KeepLast, 3)]
    public async Task DebounceDeliversOnceKeepingTheFirstOrTheLast(BufferedRuleType rule, int kept)
    {
        var recorder = new Recorder<Numbered>();
        PubSubManager.Instance.Subscribe(recorder);

        // The first call's task is held so the next two fall within the same 200 ms period.
        var period = PubSubManager.Instance.DebouncedNotify(new Numbered(1), TimeSpan.FromMilliseconds(200), rule);
        await PubSubManager.Instance.DebouncedNotify(new Numbered(2), TimeSpan.FromMilliseconds(200), rule);
        await PubSubManager.Instance.DebouncedNotify(new Numbered(3), TimeSpan.FromMilliseconds(200), rule);
        await period;
        // Sent after the period ends, so receiving exactly [kept, 99] shows that only one
        // debounced event got through.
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
        // With no count, only the cancellation from the second tick ends the run; WaitAsync makes
        // a missed cancel fail after five seconds instead of hanging.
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
        /// <summary>
        /// A blocking collection lets Take wait for events that arrive on other threads.
        /// </summary>
        private readonly BlockingCollection<T> _received = new();
        public bool Throws { get; init; }

        public void Receive(T eventData)
        {
            _received.Add(eventData);
            if (Throws)
                throw new InvalidOperationException("subscriber failed");
        }

        /// <summary>
        /// Each event gets up to five seconds; a missing one throws TimeoutException instead of
        /// blocking the test.
        /// </summary>
        public List<T> Take(int count) => Enumerable.Range(0, count)
            .Select(_ => _received.TryTake(out var e, TimeSpan.FromSeconds(5)) ? e : throw new TimeoutException())
            .ToList();
    }
}
