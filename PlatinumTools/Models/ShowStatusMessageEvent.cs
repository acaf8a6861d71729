/*
 * Status message event carrying how long to show it; a null duration becomes seven seconds.
 */
using PlatinumTools.Core.Events;

namespace PlatinumTools.Models
{
    public class ShowStatusMessageEvent : ShowMessageEvent
    {
        public ShowStatusMessageEvent(string message, TimeSpan? duration = null) : base(message)
        {
            this.Duration = duration ?? TimeSpan.FromSeconds(7.0);
        }

        public TimeSpan Duration { get; }
    }
}
