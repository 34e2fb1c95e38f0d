/*
 * Notification message that shows fixed text, with an optional custom button and a tag used to
 * spot duplicates.
 */
using System;
using Caliburn.Micro;

namespace ElbeBex.View
{
    public class WarningMessageViewModel : Screen, INotificationMessage
    {
        private readonly string _text;
        private readonly Action<INotificationMessage> _customButtonAction;

        public WarningMessageViewModel(string text, string customButtonText = null, Action<INotificationMessage> customButtonAction = null, object tag = null)
        {
            _text = text;
            _customButtonAction = customButtonAction;
            CustomButtonText = customButtonText;
            Tag = tag;
        }

        /// <summary>
        /// The text doubles as the display name; the empty setter ignores every assignment, so the
        /// getter keeps returning the constructor text.
        /// </summary>
        public override string DisplayName
        {
            get { return _text; }
            set { }
        }

        public void CustomButtonExecute()
        {
            // Passes this message to the action and does nothing when no action was given.
            _customButtonAction?.Invoke(this);
        }

        /// <summary>
        /// The button shows only when both non-blank button text and an action exist.
        /// </summary>
        public bool IsVisibleCustomButton => !string.IsNullOrWhiteSpace(CustomButtonText) && _customButtonAction != null;

        public string CustomButtonText { get; private set; }

        public object Tag { get; set; }
    }
}
