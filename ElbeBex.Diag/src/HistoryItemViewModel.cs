/*
 * Holds one logged snapshot of a diagnostic cause for display, filtering and export. Every setter
 * raises a change notification only when its value actually changes. State, PrevState and
 * IsDisabled also derive read-only display strings, which Filter searches along with the raw
 * fields. Buble and Tunnel pass messages through the entry, and Buble sends them up to Parent when
 * it is an event hub.
 */
using System;
using System.Linq;

using Caliburn.Micro;
using ElbeBex.View;

namespace ElbeBex.Diag
{
    public class HistoryItemViewModel : PropertyChangedBase, IHaveDisplayName, IEventHub, IChild
    {
        private string _id;
        private string _channel;
        private bool _isDeviceOnline;
        private string _displayName;
        private StateEnum _state;
        private string _deviceType;
        private string _address;
        private bool _isDisabled;
        private string _reason;
        private string _description;
        private string _dateString;
        private StateEnum _prevState;
        private string _prevReason;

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

        public string Channel
        {
            get { return _channel; }
            set
            {
                if (value == _channel) return;
                _channel = value;
                NotifyOfPropertyChange(() => Channel);
            }
        }

        public string DateString
        {
            get { return _dateString; }
            set
            {
                if (value == _dateString) return;
                _dateString = value;
                NotifyOfPropertyChange(() => DateString);
            }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (value == _displayName) return;
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        public StateEnum State
        {
            get { return _state; }
            set
            {
                // The second test matters on first use: StateString starts null, so assigning the
                // enum's default value still goes through and fills in the text whenever its
                // display name is not null.
                if (value == _state && StateEnumLocalize.GetDisplayName(value) == StateString) return;
                _state = value;
                NotifyOfPropertyChange(() => State);
                StateString = StateEnumLocalize.GetDisplayName(value);
                NotifyOfPropertyChange(() => StateString);
            }
        }

        public StateEnum PrevState
        {
            get { return _prevState; }
            set
            {
                // Uses the same guard as State, so PrevStateString is filled in even for the
                // default value.
                if (value == _prevState && StateEnumLocalize.GetDisplayName(value) == PrevStateString) return;
                _prevState = value;
                NotifyOfPropertyChange(() => PrevState);
                PrevStateString = StateEnumLocalize.GetDisplayName(value);
                NotifyOfPropertyChange(() => PrevStateString);
            }
        }

        /// <summary>
        /// Set only by the State setter; read by Filter and by the CSV export.
        /// </summary>
        public string StateString { get; private set; }

        public string PrevStateString { get; private set; }


        /// <summary>
        /// Get-only, so callers add to this collection rather than replace it.
        /// </summary>
        public IObservableCollection<TileViewModel> DependentTiles { get; } = new BindableCollection<TileViewModel>();

        public string DeviceType
        {
            get { return _deviceType; }
            set
            {
                if (value == _deviceType) return;
                _deviceType = value;
                NotifyOfPropertyChange(() => DeviceType);
            }
        }

        public string Address
        {
            get { return _address; }
            set
            {
                if (value == _address) return;
                _address = value;
                NotifyOfPropertyChange(() => Address);
            }
        }

        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                if (value == _isDisabled) return;
                _isDisabled = value;
                // DisabledText changes only on a real change, so an entry that is never set to
                // true keeps null here rather than an empty string; Filter's null checks cover
                // that case.
                DisabledText = value ? DiagRS.Diag_IsDisabled : string.Empty;
                NotifyOfPropertyChange(() => IsDisabled);
                NotifyOfPropertyChange(() => DisabledText);
            }
        }

        public string DisabledText { get; private set; }
        public string Reason
        {
            get { return _reason; }
            set
            {
                if (value == _reason) return;
                _reason = value;
                NotifyOfPropertyChange(() => Reason);
            }
        }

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

        /// <summary>
        /// Splits the already normalized text on spaces and requires every term to appear,
        /// case-insensitively, in at least one listed field; blank input matches everything. For
        /// example, "bus ok" passes if "bus" is in Address and "ok" is in StateString, but fails if
        /// either term is found nowhere. Id, DateString and Description are not searched.
        /// </summary>
        public bool Filter(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return true;

            foreach (var s in value.Split(' ').Where(a => !string.IsNullOrWhiteSpace(a)))
            {
                // For a null field, the lifted comparison null >= 0 is false, so that field counts
                // as no match instead of throwing.
                if (!(DisplayName?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                      DisabledText?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                      Address?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                      DeviceType?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                      Reason?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                      StateString?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                      Channel?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                      PrevReason?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                      PrevStateString?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)) return false;
            }
            return true;
        }

        public virtual void Buble<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            (Parent as IEventHub)?.Buble(msg);
        }

        /// <summary>
        /// Entries have no children, so tunneling stops here and DependentTiles are not visited.
        /// </summary>
        public virtual void Tunnel<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
        }

        /// <summary>
        /// Buble forwards upward only when this is an IEventHub; otherwise the message stops at
        /// this entry.
        /// </summary>
        public object Parent { get; set; }

        public string PrevReason
        {
            get { return _prevReason; }
            set
            {
                if (value == _prevReason) return;
                _prevReason = value;
                NotifyOfPropertyChange(() => PrevReason);
            }
        }

    }
}
