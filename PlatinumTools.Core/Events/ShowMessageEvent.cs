/*
 * Base for events carrying a message text that is set once at construction.
 */
namespace PlatinumTools.Core.Events;

public abstract class ShowMessageEvent : EventData
{
    public ShowMessageEvent(string message)
    {
       Message = message;
    }

    public string Message { get; }
}
