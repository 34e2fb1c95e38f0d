/*
 * Holds a display text together with a state and exposes that state both as a StateEnum and as
 * four flags for views to bind. Setting State recomputes IsUnknown, IsError, IsWarning and
 * IsNormal so that at most one is true, none for None, and then raises its own change
 * notification. Set(value, state) assigns both; Set(state) first picks a resource text for the
 * state. In design mode the constructor starts a one-second timer that cycles through every state
 * and sample text.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Caliburn.Micro;
using CommonKit;

namespace ElbeBex.RcuV2
{
    public class ValueWithStateViewModel : Screen
    {
        private string _value;
        private bool _isError;
        private bool _isWarning;
        private bool _isNormal;
        /// <summary>
        /// Starts true because the initial state is Unknown, and the constructor's State assignment
        /// does not recompute the flags.
        /// </summary>
        private bool _isUnknown = true;
        private StateEnum _state;
        private bool _isVisible = true;

        public ValueWithStateViewModel()
        {
            // _state already defaults to Unknown, the first enum member, so this assignment hits
            // the equality check and returns early; the field initializers above provide the
            // matching flags.
            State = StateEnum.Unknown;
            if (Execute.InDesignMode)
            {
                DisplayName = RS.LimitedValueView_Value;
                // Declaration order gives five states, Unknown, Error, Warning, Normal and None,
                // matching the five sample texts.
                var states = Enum.GetValues(typeof (StateEnum)).Cast<StateEnum>().ToArray();
                string[] values = {
                                      RS.ValueWithStateViewModel_Set_Unknown, RS.ValueWithStateViewModel_Set_Error, RS.ValueWithStateViewModel_Set_Warning, RS.ValueWithStateViewModel_Set_Normal, RS.ValueWithStateViewModel_No
                                  };
                // The timer first fires after one second and then every second with ticks 0, 1, 2
                // and so on; tick 6 gives index 6 % 5 = 1, which is Error with the second text.
                Observable.Timer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1)).Subscribe(c =>
                {
                    State = states[c % states.Length];
                    Value = values[c % values.Length];
                });
            }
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
                // Assigning the current state raises no notifications at all.
                if (value == _state) return;

                _state = value;

                // Each flag setter notifies only when its value actually changes, and all flags
                // are updated before State's own notification.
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
                    // None clears all four flags, unlike Unknown, which sets IsUnknown.
                    case StateEnum.None:
                        IsUnknown = false;
                        IsError = false;
                        IsWarning = false;
                        IsNormal = false;
                        break;
                    default:
                        // Only a value outside the declared members, such as (StateEnum)7, reaches
                        // this branch.
                        throw new ArgumentOutOfRangeException("value", value, null);
                }

                NotifyOfPropertyChange(() => State);
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                // String == compares contents, so assigning an equal text raises no notification.
                if (value == _value) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        /// <summary>
        /// Value is assigned first, so handlers of State's notification already see the new text.
        /// </summary>
        public void Set(string value, StateEnum state)
        {
            Value = value;
            State = state;
        }

        /// <summary>
        /// Maps only four states to resource texts; None throws here even though the State setter
        /// accepts it.
        /// </summary>
        public void Set(StateEnum state)
        {
            string value;
            switch (state)
            {
                case StateEnum.Unknown:
                    value = RS.ValueWithStateViewModel_Set_Unknown;
                    break;
                case StateEnum.Error:
                    value = RS.ValueWithStateViewModel_Set_Error;
                    break;
                case StateEnum.Warning:
                    value = RS.ValueWithStateViewModel_Set_Warning;
                    break;
                case StateEnum.Normal:
                    value = RS.ValueWithStateViewModel_Set_Normal;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
            Set(value, state);
        }
    }

    /// <summary>
    /// Unknown is the default value; the design-time cycle follows this declaration order.
    /// </summary>
    public enum StateEnum
    {
        Unknown,
        Error,
        Warning,
        Normal,
        None
    }
}
