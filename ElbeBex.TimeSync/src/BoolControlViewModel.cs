/*
 * Holds a boolean value and two caption strings, one for its true state and one for its false
 * state. Each setter raises a Caliburn.Micro property-change notification only when the new value
 * differs from the stored one, so bound views are not refreshed for unchanged values.
 */
using Caliburn.Micro;

namespace ElbeBex.TimeSync {
    public class BoolControlViewModel: PropertyChangedBase {
        public bool Value {
            get { return _value; }
            set {
                if (value.Equals(_value)) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public string FalseText {
            get { return _falseText; }
            set {
                if (value == _falseText) return;
                _falseText = value;
                NotifyOfPropertyChange(() => FalseText);
            }
        }

        public string TrueText {
            get { return _trueText; }
            set {
                if (value == _trueText) return;
                _trueText = value;
                NotifyOfPropertyChange(() => TrueText);
            }
        }

        private bool _value;
        private string _falseText;
        private string _trueText;
    }
}
