/*
 * Bindable entry with a title, a text value and a ValueStateEnum state; each setter raises a
 * change only when the new value differs from the stored one.
 */
using Caliburn.Micro;

namespace ElbeBex.View
{
    public class StateValueViewModel : PropertyChangedBase, IHaveDisplayName
    {
        private ValueStateEnum _state;
        private string _value;
        private string _displayName;

        public ValueStateEnum State
        {
            get { return _state; }
            set
            {
                if (value == _state)
                {
                    return;
                }
                _state = value;
                NotifyOfPropertyChange(() => State);
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (value == _value)
                {
                    return;
                }
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public void Set(string value, ValueStateEnum state)
        {
            // Value is set before State, so bindings see the text change first; either
            // notification is skipped when that part is unchanged.
            Value = value;
            State = state;
        }

        /// <summary>
        /// Public setter; StateValueCollectionViewModel fills it with the lookup title.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (value == _displayName)
                {
                    return;
                }
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }
    }
}
