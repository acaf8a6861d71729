namespace PlatinumTools.Core.Events;

/// <summary>
/// Base of every event sent through the hub; the id tells events apart in the log.
/// </summary>
public abstract class EventData
{
    public Guid Id { get; } = Guid.NewGuid();
}
