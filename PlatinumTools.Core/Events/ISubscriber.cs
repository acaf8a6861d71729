/*
 * Callback a publisher invokes once for each pushed event.
 */
namespace PlatinumTools.Core.Events;

public interface ISubscriber<in T> where T : EventData
{
    void Receive(T eventData);
}
