using System.Collections.Concurrent;
using ZenvoVo.Core.Logging;

namespace PlatinumTools.Core.Events;

/// <summary>
/// Process-wide hub; every Notify runs on one background thread, so subscribers see events in the
/// order they were queued.
/// </summary>
public sealed class PubSubManager
{
    static readonly ILog Log = LogProvider.For<PubSubManager>();
    /// <summary>
    /// ExecutionAndPublication runs the constructor once, so only one worker thread is started.
    /// </summary>
    static readonly Lazy<PubSubManager> Lazy =
        new Lazy<PubSubManager>(
            () => new PubSubManager(),
            LazyThreadSafetyMode.ExecutionAndPublication
        );

    public static PubSubManager Instance => Lazy.Value;

    static PubSubManager()
    {
        Log.Info("Initialization complete");
    }

    private PubSubManager()
    {
        _publisherMap = new ConcurrentDictionary<Type, object>();
        _debouncedEvents = new ConcurrentDictionary<Type, object>();
        _invocationQ = new BlockingCollection<Action>();
        // Background thread so a blocked Take never keeps the process alive at exit.
        _invocationThread = new Thread(InvocationWorker)
        {
            IsBackground = true
        };
        _invocationThread.Start();
    }

    private readonly ConcurrentDictionary<Type, object> _debouncedEvents;
    private readonly ConcurrentDictionary<Type, object> _publisherMap;
    private readonly BlockingCollection<Action> _invocationQ;
    private readonly Thread _invocationThread;

    public void Subscribe<TEvent>(ISubscriber<TEvent> client) where TEvent : EventData
    {
        GetPublisher<TEvent>().Subscribe(client);
        Log.Trace("Subscribed " + client.GetType().Name + " to " + typeof(TEvent).Name);
    }

    /// <summary>
    /// Returns at once; the push happens later on the worker thread, so subscribers must not expect
    /// to run on the caller's thread.
    /// </summary>
    public void Notify<TEvent>(TEvent eventData) where TEvent : EventData
    {
        var task = () =>
        {
            var publisher = GetPublisher<TEvent>();
            var preTime = DateTime.Now;
            publisher.Push(eventData);
            var span = DateTime.Now - preTime;
            Log.Trace("Pushed {0}:{1} in {2}", eventData.Id, typeof(TEvent), span);
        };
        _invocationQ.Add(task);
    }

    /// <summary>
    ///     Overload to stop notifications when an <see cref="ExclusiveFlashUpdate" /> is active
    /// </summary>
    /// <param name="eventData"></param>
    public void Notify(DeviceNotificationEvent eventData)
    {
        if (ExclusiveFlashUpdate.Instance.IsLocked)
            return;
        Notify<DeviceNotificationEvent>(eventData);
    }

    /// <summary>
    /// Only the first call per event type starts the timer; later calls within the period return
    /// immediately, replacing the data only under KeepLast. The rule type of later calls is
    /// ignored.
    /// </summary>
    public async Task DebouncedNotify<TEvent>(TEvent eventData, TimeSpan period, BufferedRuleType ruleType)
        where TEvent : EventData
    {
        var eventType = typeof(TEvent);
        Log.Trace($"Debouncing {eventType} for {period}");
        if (_debouncedEvents.TryGetValue(eventType, out var bufferedEventObj))
        {
            if (bufferedEventObj is BufferedEvent<TEvent> pendingEvent
                && pendingEvent.RuleType == BufferedRuleType.KeepLast)
            {
                pendingEvent.Data = eventData;
                Log.Trace($"Debounced {eventType}, keeping last");
            }

            return;
        }

        // The entry is stored before awaiting, so concurrent calls for the same type see it and
        // merge into it; a call that lost the race to store its own merges the same way.
        var bufferedEvent = new BufferedEvent<TEvent>(DelegatedNotify, period, eventData)
        {
            RuleType = ruleType
        };
        if (!_debouncedEvents.TryAdd(eventType, bufferedEvent))
        {
            await DebouncedNotify(eventData, period, ruleType);
            return;
        }
        await bufferedEvent.Execute();
        Log.Trace($"Debounce of {eventType} complete, event pushed");
    }

    /// <summary>
    /// Removing the entry after queueing lets the next DebouncedNotify of this type open a new
    /// period. A device notification goes through its own overload, which holds it back during a
    /// flash update.
    /// </summary>
    private void DelegatedNotify<TEvent>(TEvent eventData) where TEvent : EventData
    {
        if (eventData is DeviceNotificationEvent deviceNotification)
            Notify(deviceNotification);
        else
            Notify(eventData);
        _debouncedEvents.TryRemove(typeof(TEvent), out _);
    }

    public void Unsubscribe<TEvent>(ISubscriber<TEvent> client) where TEvent : EventData
    {
        GetPublisher<TEvent>().Remove(client);
        Log.Debug("Unsubscribed " + client.GetType().Name + " from " + typeof(TEvent).Name);
    }

    private IPublisher<TEvent> GetPublisher<TEvent>() where TEvent : EventData
    {
        // if it doesn't exist than we create it and store it then return it
        var publisherObj = _publisherMap.GetOrAdd(typeof(TEvent),
            key => Activator.CreateInstance(typeof(GenericPublisher<>).MakeGenericType(key)));

        if (publisherObj is not IPublisher<TEvent> publisher)
            throw new PubSubException($"Cannot convert {publisherObj} to IPublisher<TEvent>");

        return publisher;
    }

    private void InvocationWorker()
    {
        while (true)
        {
            // Take blocks until work arrives; an exception thrown by a task would end this loop
            // and stop all delivery.
            var task = _invocationQ.Take();
            task();
        }
    }
}
