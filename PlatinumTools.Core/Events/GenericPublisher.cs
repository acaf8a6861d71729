/*
 * Delivers each pushed event to every subscriber in a thread-safe set. Push calls the subscribers
 * one after another, and a subscriber that throws is logged and skipped, so the others still
 * receive the event. Push then returns the size of the set. Dispose empties the set.
 */
using ConcurrentCollections;
using ZenvoVo.Core.Logging;

namespace PlatinumTools.Core.Events;

public class GenericPublisher<T> : IPublisher<T> where T : EventData
{
    private static readonly ILog Logger = LogProvider.For<GenericPublisher<T>>();
    private readonly ConcurrentHashSet<ISubscriber<T>> _subscribers;

    public GenericPublisher()
    {
        _subscribers = new ConcurrentHashSet<ISubscriber<T>>();
    }

    public void Subscribe(ISubscriber<T> client)
    {
        _subscribers.Add(client);
    }

    public int Push(T eventData)
    {
        foreach (var subscriber in _subscribers)
            try
            {
                subscriber.Receive(eventData);
            }
            catch (Exception e)
            {
                Logger.Error(e, $"client {subscriber.GetType()} failed to handle a {eventData.GetType()} event");
            }

        // This count includes subscribers whose Receive threw.
        return _subscribers.Count;
    }

    public void Remove(ISubscriber<T> client)
    {
        _subscribers.TryRemove(client);
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
        Logger.Debug("Disposing {Type}", typeof(T).Name);
        _subscribers.Clear();
    }
}
