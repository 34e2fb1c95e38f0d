/*
 * Screen for one displayed value and its state. Setting State fans out into four mutually
 * exclusive flags, IsUnknown, IsError, IsWarning and IsNormal, so a view can bind each look to a
 * plain bool, while None clears all four. Set assigns text and state together, and OnNext applies
 * a StateArgs the same way. Each setter raises a notification only on a real change.
 */
using System;
using System.Linq.Expressions;
using Caliburn.Micro;

namespace ElbeBex.DmRcu
{
    public class ValueWithStateViewModel : Screen
    {
        private string _value;
        private bool _isError;
        private bool _isWarning;
        private bool _isNormal;
        private StateEnum _state;
        /// <summary>
        /// Starts true so that the flags already read Unknown even if the constructor's State
        /// assignment returns early because _state already equals Unknown.
        /// </summary>
        private bool _isUnknown = true;
        private bool _isVisible = true;

        public ValueWithStateViewModel()
        {
            State = StateEnum.Unknown;
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public bool IsUnknown
        {
            get { return _isUnknown; }
            private set
            {
                if (value == _isUnknown) return;
                _isUnknown = value;
                NotifyOfPropertyChange(() => IsUnknown);
            }
        }

        public bool IsError
        {
            get { return _isError; }
            private set
            {
                if (value == _isError) return;
                _isError = value;
                NotifyOfPropertyChange(() => IsError);
            }
        }

        public bool IsWarning
        {
            get { return _isWarning; }
            private set
            {
                if (value == _isWarning) return;
                _isWarning = value;
                NotifyOfPropertyChange(() => IsWarning);
            }
        }

        public bool IsNormal
        {
            get { return _isNormal; }
            // Unlike the other flags, this setter is public, and setting it directly leaves State
            // and the other flags untouched.
            set
            {
                if (value == _isNormal) return;
                _isNormal = value;
                NotifyOfPropertyChange(() => IsNormal);
            }
        }

        public StateEnum State
        {
            get { return _state; }
            set
            {
                // Equal values return before the flags are touched, so the flags change only
                // together with _state.
                if (value == _state) return;
                _state = value;
                // The flags are updated before State's own notification, so listeners to State see
                // flags that already match.
                switch (value)
                {
                    case StateEnum.Unknown:
                        IsUnknown = true;
                        IsError = false;
                        IsWarning = false;
                        IsNormal = false;
                        break;
                    case StateEnum.Error:
                        IsUnknown = false;
                        IsError = true;
                        IsWarning = false;
                        IsNormal = false;
                        break;
                    case StateEnum.Warning:
                        IsUnknown = false;
                        IsError = false;
                        IsWarning = true;
                        IsNormal = false;
                        break;
                    case StateEnum.Normal:
                        IsUnknown = false;
                        IsError = false;
                        IsWarning = false;
                        IsNormal = true;
                        break;
                    // None clears all four flags, IsUnknown included, so nothing is highlighted.
                    case StateEnum.None:
                        IsUnknown = false;
                        IsError = false;
                        IsWarning = false;
                        IsNormal = false;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
                NotifyOfPropertyChange(()=>State);
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (value == _value) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public void Set(string value, StateEnum state)
        {
            // Value is set before State, so listeners to State already see the new text.
            Value = value;
            State = state;
        }

        public void Set(StateEnum state)
        {
            // The text becomes the localized display name of the state.
            Set(StateEnumLocalize.GetDisplayName(state), state);
        }

        public override object GetView(object context = null)
        {
            return null;
        }

        public void OnNext(StateArgs value)
        {
            // The argument must be non-null; its Value and State are applied in that order through
            // Set.
            Set(value.Value,value.State);
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}
