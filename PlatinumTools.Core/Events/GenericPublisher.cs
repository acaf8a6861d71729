using ConcurrentCollections;
using ZenvoVo.Core.Logging;

namespace PlatinumTools.Core.Events;

/// <summary>
/// Holds subscribers for one event type; a set, so subscribing the same client twice delivers only
/// once.
/// </summary>
public class GenericPublisher<T> : IPublisher<T> where T : EventData
{
    private static readonly ILog Logger = LogProvider.For<GenericPublisher<T>>();
    private readonly ConcurrentHashSet<ISubscriber<T>> _deviceEventSubscribers;

    public GenericPublisher()
    {
        _deviceEventSubscribers = new ConcurrentHashSet<ISubscriber<T>>();
    }

    public void Subscribe(ISubscriber<T> client)
    {
        _deviceEventSubscribers.Add(client);
    }

    /// <summary>
    /// A failing subscriber is logged and skipped so the rest still receive the event; returns the
    /// subscriber count, not the number that succeeded.
    /// </summary>
    public int Push(T eventData)
    {
        foreach (var subscriber in _deviceEventSubscribers)
            try
            {
                subscriber.Receive(eventData);
            }
            catch (Exception e)
            {
                Logger.Error(e, $"client {subscriber.GetType()} failed to handle a {eventData.GetType()} event");
            }

        return _deviceEventSubscribers.Count;
    }

    public void Remove(ISubscriber<T> client)
    {
        _deviceEventSubscribers.TryRemove(client);
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
        Logger.Debug("Disposing {Type}", typeof(T).Name);
        _deviceEventSubscribers.Clear();
    }
}
