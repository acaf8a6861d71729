using ZenvoVo.Platinum.Pubsub;

namespace PlatinumTools.Core.Events;

/// <summary>
/// Hands an event raised by the acceptor itself on to the tool's subscribers.
/// </summary>
public class AcceptorEvent : EventData
{
    public AcceptorEvent(BaseEvent e)
    {
        Event = e;
    }

    public BaseEvent Event { get; }
}
