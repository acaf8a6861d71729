/*
 * Contract for publishing events of one type to registered subscribers.
 */
namespace PlatinumTools.Core.Events;

public interface IPublisher<T> : IDisposable where T : EventData
{
    void Subscribe(ISubscriber<T> client);
    int Push(T eventData);
    void Remove(ISubscriber<T> client);
}
