/*
 * Base list item for the grouped list. Each property setter skips equal values and otherwise
 * raises a change notification, so bound views update only on real changes. Filter decides whether
 * the item matches search text, and a closing deactivation leads into a one-time Dispose that
 * calls the DisposeOnce hook for subclasses.
 */
using System;
using System.Threading;
using Caliburn.Micro;

namespace ElbeBex.Gspn1Rcu
{
    public class GroupedListItemBase : Screen, IGroupedListItem
    {
        private string _id;
        public string Id
        {
            get { return _id; }
            set
            {
                if (value == _id) return;
                _id = value;
                NotifyOfPropertyChange(() => Id);
            }
        }

        private string _iconName;
        public string IconName
        {
            get { return _iconName; }
            set
            {
                if (value == _iconName) return;
                _iconName = value;
                NotifyOfPropertyChange(() => IconName);
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        private string _groupDisplayName;
        public string GroupDisplayName
        {
            get { return _groupDisplayName; }
            set
            {
                if (value == _groupDisplayName) return;
                _groupDisplayName = value;
                NotifyOfPropertyChange(() => GroupDisplayName);
            }
        }

        private bool _isAvailable;
        public bool IsAvailable
        {
            get { return _isAvailable; }
            set
            {
                if (value == _isAvailable) return;
                _isAvailable = value;
                NotifyOfPropertyChange(() => IsAvailable);
            }
        }

        private bool _isFavorite;
        public bool IsFavorite
        {
            get { return _isFavorite; }
            set
            {
                if (value == _isFavorite) return;
                _isFavorite = value;
                NotifyOfPropertyChange(() => IsFavorite);
            }
        }

        private bool _isPinned;
        public bool IsPinned
        {
            get { return _isPinned; }
            set
            {
                if (value == _isPinned) return;
                _isPinned = value;
                NotifyOfPropertyChange(() => IsPinned);
            }
        }

        public bool Filter(string value)
        {
            // Blank, empty or null text matches every item; otherwise String.Contains does an
            // ordinal, case-sensitive substring test on DisplayName, so "Dev" matches "Device 1"
            // but "dev" does not.
            return string.IsNullOrWhiteSpace(value) || DisplayName.Contains(value);
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // Only a closing deactivation disposes the item; a plain deactivation keeps it usable.
            if (close)
            {
                Dispose();
            }
        }

        public void Dispose()
        {
            // CompareExchange sets the flag from 0 to 1 atomically, so only the first call, even
            // across threads, reaches DisposeOnce; later calls see 1 and return.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
            {
                return;
            }

            DisposeOnce();
        }

        /// <summary>
        /// Empty hook for subclasses; runs at most once per instance.
        /// </summary>
        protected virtual void DisposeOnce()
        {

        }

        /// <summary>
        /// 0 until the first Dispose, 1 after; changed only through Interlocked.
        /// </summary>
        private int _isDisposed;
    }
}
