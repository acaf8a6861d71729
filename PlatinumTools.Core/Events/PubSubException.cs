/*
 * Raised when a stored publisher does not match its requested event type.
 */
namespace PlatinumTools.Core.Events;

public class PubSubException : PlatinumToolsException
{
    public PubSubException(string message) : base(message)
    {
    }
}
