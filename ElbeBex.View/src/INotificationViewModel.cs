/*
 * Notification holder: messages are added singly and listed, with a settable maximum message
 * count.
 */
using System.Collections.Generic;

namespace ElbeBex.View
{
    public interface INotificationViewModel
    {
        int MaxMessageCount { get; set; }

        void AddMessage(INotificationMessage message);

        IEnumerable<INotificationMessage> Messages { get; }
    }
}
