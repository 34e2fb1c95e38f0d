/*
 * Holds VOR real-time telemetry state for a tab displayed as "Общие": the current VorRtt Value, an
 * Error text, a HasError flag and a PowerOff flag. Each property raises a change notification only
 * when its value actually changes. Nothing in this class polls, so the properties change only when
 * they are set from outside. The driver passed to the constructor is kept in _vor.
 */
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.UrbNet;

namespace ElbeBex.Rcu
{
    public class VorRttCommonViewModel : Screen
    {
        private readonly IVorDriver _vor;
        private bool _hasError;
        private string _error;
        private bool _powerOff;
        /// <summary>
        /// Starts as an empty VorRtt rather than null, so bindings to its members have an object
        /// before the first update.
        /// </summary>
        private VorRtt _value = new VorRtt();

        public VorRttCommonViewModel(IVorDriver vor)
        {
            _vor = vor;
            // The field already defaults to false, so this assignment returns early and raises no
            // notification.
            HasError = false;
            DisplayName = "Общие";
        }


        public VorRtt Value
        {
            get { return _value; }
            set
            {
                if (Equals(value, _value)) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public string Error
        {
            get { return _error; }
            set
            {
                // String equality compares contents, so setting the same text again raises
                // nothing.
                if (value == _error) return;
                _error = value;
                NotifyOfPropertyChange(() => Error);
            }
        }

        public bool HasError
        {
            get { return _hasError; }
            set
            {
                if (value.Equals(_hasError)) return;
                _hasError = value;
                NotifyOfPropertyChange(() => HasError);
            }
        }

        public bool PowerOff
        {
            get { return _powerOff; }
            set { 
                if (value.Equals(_powerOff)) return;
                _powerOff = value;
                 NotifyOfPropertyChange(() => PowerOff);
            }
        }
    }
}
