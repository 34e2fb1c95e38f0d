/*
 * Holds the live status flags and timer of one group for binding, filled by observing GroupArgs
 * updates. Each OnNext copies the five fields of an update into properties whose setters raise a
 * change notification only when the value actually differs, so repeated identical updates cause no
 * refresh. Errors and completion from the source leave the current values in place.
 */
using System;
using Caliburn.Micro;
using Net.Services.DmV4;

namespace ElbeBex.DmRcu
{
    public class GroupStatusViewModel : PropertyChangedBase, IObserver<GroupArgs>
    {
        private bool _active;
        private bool _onKeyEnabled;
        private bool _offKeyEnabled;
        private long _groupTimer;
        private bool _unexpectedActivityInGroup;

        public bool Active
        {
            get => _active;
            set
            {
                // Equal value means no notification; every property below follows the same rule.
                if (value == _active) return;
                _active = value;
                NotifyOfPropertyChange(() => Active);
            }
        }


        public bool OnKeyEnabled
        {
            get => _onKeyEnabled;
            set
            {
                if (value == _onKeyEnabled) return;
                _onKeyEnabled = value;
                NotifyOfPropertyChange(() => OnKeyEnabled);
            }
        }

        public bool OffKeyEnabled
        {
            get => _offKeyEnabled;
            set
            {
                if (value == _offKeyEnabled) return;
                _offKeyEnabled = value;
                NotifyOfPropertyChange(() => OffKeyEnabled);
            }
        }

        public long GroupTimer
        {
            get => _groupTimer;
            set
            {
                if (value == _groupTimer) return;
                _groupTimer = value;
                NotifyOfPropertyChange(() => GroupTimer);
            }
        }

        public bool UnexpectedActivityInGroup
        {
            get => _unexpectedActivityInGroup;
            set
            {
                if (value == _unexpectedActivityInGroup) return;
                _unexpectedActivityInGroup = value;
                NotifyOfPropertyChange(() => UnexpectedActivityInGroup);
            }
        }

        /// <summary>
        /// Each assignment notifies on its own, so one update can raise up to five change
        /// notifications, one per field that differs.
        /// </summary>
        public void OnNext(GroupArgs value)
        {
            Active = value.Active;
            OnKeyEnabled = value.On_key_enabled;
            OffKeyEnabled = value.Off_key_enabled;
            GroupTimer = value.Timer;
            UnexpectedActivityInGroup = value.Unexpected_activity_in_group;
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}
