/*
 * Shortcuts that wrap text into a WarningMessageViewModel and hand it to
 * INotificationViewModel.AddMessage, with an optional custom button and a tag.
 */
using System;
using System.Linq;

namespace ElbeBex.View
{
    public static class NotificationExtention
    {
        /// <summary>
        /// No button text or action is given, so this message shows no custom button.
        /// </summary>
        public static void AddWarningMessage(this INotificationViewModel src, string text, object tag = null)
        {
            src.AddMessage(new WarningMessageViewModel(text, null, null, tag));
        }

        public static void AddWarningMessage(this INotificationViewModel src, string text, object tag, string customButtonText, Action<INotificationMessage> customButtonAction)
        {
            src.AddMessage(new WarningMessageViewModel(text, customButtonText, customButtonAction, tag));
        }

        public static void AddNotRepeatWarningMessage(this INotificationViewModel src, string text, object key, string customButtonText = null, Action<INotificationMessage> customButtonAction = null)
        {
            // The key is also stored as the new message's tag, so a later call with an equal key
            // is ignored while the first message is still listed.
            if (src.Messages.Any(a => a.Tag.Equals(key)))
            {
                return;
            }
            src.AddMessage(new WarningMessageViewModel(text, customButtonText, customButtonAction, key));
        }
    }
}
