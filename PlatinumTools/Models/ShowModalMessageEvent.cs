/*
 * Message event that also carries a dialog title and a MahApps MessageDialogStyle, Affirmative by
 * default, for display as a modal dialog.
 */
using MahApps.Metro.Controls.Dialogs;
using PlatinumTools.Core.Events;

namespace PlatinumTools.Models
{
    public class ShowModalMessageEvent : ShowMessageEvent
    {
        public ShowModalMessageEvent(string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative) : base(message)
        {
            Title = title;
            Style = style;
        }

        public MessageDialogStyle Style { get; }
        public string Title { get; }
    }
}
