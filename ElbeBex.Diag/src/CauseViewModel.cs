/*
 * Holds one diagnostic cause as a bindable row; each setter stores the value and raises change
 * notification only when the value differs. State and IsDisabled also derive the display texts
 * StateString and DisabledText, which Filter and the CSV export read. Filter decides whether the
 * row matches a space-separated search text. GetPersistentCopy builds a detached copy of the
 * values, and Buble and Tunnel connect the row to the hub chain through Parent.
 */
using System.Linq;
using Caliburn.Micro;
using CommonKit;
using ElbeBex.View;

namespace ElbeBex.Diag
{
    public class CauseViewModel : PropertyChangedBase, IHaveDisplayName, IEventHub, IChild
    {
        private string _displayName;
        private StateEnum _state;
        private string _reason;
        private string _channel;
        private string _deviceType;
        private string _address;
        private bool _isDisabled;
        private string _description;
        private bool _isHidden;
        private bool _isDataRefreshing;
        private bool _isDeviceOnline;        
        private string _id;

        #region Id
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
        #endregion

        /// <summary>
        /// Settable only from this class or derived ones; GetPersistentCopy carries the value over
        /// to the copy.
        /// </summary>
        public bool IsDublicate { get; protected set; }
        public bool IsGenerateHistory { get; set; }
        #region Channel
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
        #endregion


        public bool IsDeviceOnline
        {
            get { return _isDeviceOnline; }
            set
            {
                if (value == _isDeviceOnline)
                {
                    return;
                }
                _isDeviceOnline = value;
                NotifyOfPropertyChange(() => IsDeviceOnline);
            }
        }

        #region DisplayName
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
        #endregion

        public StateEnum State
        {
            get { return _state; }
            set
            {
                // Returns early only when the value is unchanged and StateString already holds its
                // localized name. On a new instance StateString is null, so even assigning the
                // default state goes on and fills StateString.
                if(value == _state && StateEnumLocalize.GetDisplayName(value).Equals(StateString)) return;
                _state = value;
                NotifyOfPropertyChange(() => State);
                // StateString has a private setter, so this setter is its only writer; both
                // notifications follow the field update.
                StateString = StateEnumLocalize.GetDisplayName(value);
                NotifyOfPropertyChange(() => StateString);
            }
        }


        public string StateString { get; private set; }

        #region DeviceType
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
        #endregion


        #region Address
        /// <summary>
        /// Нормированный адрес прибора в который попала причина
        /// </summary>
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
        #endregion

        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                if (value == _isHidden) return;
                _isHidden = value;
                NotifyOfPropertyChange(() => IsHidden);                
            }
        }

        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {                                
                if (value == _isDisabled) return;
                _isDisabled = value;
                // DisabledText is filled before either notification so that bound views read the
                // new text; an enabled cause gets an empty string. A new instance keeps
                // DisabledText null until IsDisabled first becomes true, because assigning false
                // to a false field returns early.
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

        public bool IsDataRefreshing
        {
            get { return _isDataRefreshing; }
            set
            {
                if (value == _isDataRefreshing) return;
                _isDataRefreshing = value;
                NotifyOfPropertyChange(() => IsDataRefreshing);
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
        /// Starts empty for each instance, and GetPersistentCopy does not copy it.
        /// </summary>
        public IObservableCollection<TileViewModel> DependentTiles { get; } = new BindableCollection<TileViewModel>();

        #region Filter

        public bool Filter(string value)
        {
            // Null or whitespace text matches every row.
            if (value.IsNullOrWhiteSpace()) return true;
            
            // Each space-separated token must occur, ignoring case, in at least one of the seven
            // text fields, and a null field counts as no match. Example: 'pump 3' keeps a row
            // whose DeviceType contains 'Pump' and whose Address contains '3'. It rejects the row
            // if no field contains '3'.
            foreach (var token in value.Split(' ').Where(a=> !a.IsNullOrWhiteSpace()))
            {
                // The non-short-circuit & evaluates all seven lookups, and the row fails as soon
                // as one token is absent from every field.
                if ((DisplayName?.IndexOf(token, 0, System.StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0 &
                    (DisabledText?.IndexOf(token, 0, System.StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0 &
                    (Address?.IndexOf(token, 0, System.StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0 &
                    (DeviceType?.IndexOf(token, 0, System.StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0 &
                    (Reason?.IndexOf(token, 0, System.StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0 &
                    (StateString?.IndexOf(token, 0, System.StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0 &
                    (Channel?.IndexOf(token, 0, System.StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Assigns through the setters, so StateString and DisabledText are recomputed for the
        /// copy. Parent is not copied and DependentTiles starts empty, which leaves the copy
        /// outside the hub chain.
        /// </summary>
        public CauseViewModel GetPersistentCopy()
        {
            return new CauseViewModel
            {
                Id = Id, IsDublicate = IsDublicate, IsGenerateHistory = IsGenerateHistory, Channel = Channel,
                IsDeviceOnline = IsDeviceOnline, DisplayName = DisplayName, State = State, DeviceType = DeviceType,
                Address = Address, IsHidden = IsHidden, IsDisabled = IsDisabled, Reason = Reason,
                IsDataRefreshing = IsDataRefreshing, Description = Description
            };
        }

        #region EventHubs
        /// <summary>
        /// Handles the message here when this type implements IEventHanlde for it, then forwards
        /// the message to Parent if Parent is an IEventHub.
        /// </summary>
        public virtual void Buble<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            (Parent as IEventHub)?.Buble(msg);
        }

        /// <summary>
        /// Stops at this row, since a cause has no children to pass the message on to.
        /// </summary>
        public virtual void Tunnel<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
        }

        /// <summary>
        /// While this is null or not an IEventHub, Buble ends at this row.
        /// </summary>
        public object Parent { get; set; }
        #endregion
    }
}
