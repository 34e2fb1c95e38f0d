/*
 * Keeps a bounded list of active notification messages. Adding goes through ActivateItem, and both
 * adding a message and lowering MaxMessageCount deactivate and close the oldest items until the
 * count fits the limit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;

namespace ElbeBex.View
{
    /// <summary>
    /// NonShared creation means each import gets its own instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(INotificationViewModel))]
    public class NotificationViewModel : Conductor<INotificationMessage>.Collection.AllActive, INotificationViewModel
    {
        private int _maxMessageCount;

        public NotificationViewModel()
        {
            // The field starts at 0, so this assignment passes the equality guard and sets the
            // limit.
            MaxMessageCount = 3;
        }

        public int MaxMessageCount
        {
            get { return _maxMessageCount; }
            set
            {
                if (value == _maxMessageCount)
                {
                    return;
                }
                if (value < 0)
                {
                    // Negative limits are clamped to 0, which closes every current message and
                    // each one added afterwards.
                    value = 0;
                }
                _maxMessageCount = value;
                CheckMaxMessageCount();
                NotifyOfPropertyChange(() => MaxMessageCount);
            }
        }

        private void CheckMaxMessageCount()
        {
            while (MaxMessageCount < Items.Count)
            {
                // Items.First() is the oldest entry: with a limit of 3, adding a fourth message
                // deactivates the first one with close set to true.
                DeactivateItem(Items.First(), true);
            }
        }

        public void CloseItem(INotificationMessage screen)
        {
            DeactivateItem(screen, true);
        }

        public override void ActivateItem(INotificationMessage item)
        {
            base.ActivateItem(item);
            CheckMaxMessageCount();
        }

        public void AddMessage(INotificationMessage message)
        {
            ActivateItem(message);
        }

        public IEnumerable<INotificationMessage> Messages => Items;
    }
}
