/*
 * A single channel checkbox inside an export group, carrying checked and enabled flags that notify
 * the view only when their value really changes.
 */
using Caliburn.Micro;

namespace ElbeBex.Rdf
{
    public class RdfExportGroupItemViewModel : PropertyChangedBase
    {
        private bool _isChecked;
        private bool _isEnabled;

        public RdfExportGroupItemViewModel()
        {
            // Every row begins enabled and unchecked.
            IsEnabled = true;
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value.Equals(_isChecked)) return;
                _isChecked = value;
                NotifyOfPropertyChange(()=>IsChecked);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                NotifyOfPropertyChange(()=>IsEnabled);
            }
        }
    }
}
