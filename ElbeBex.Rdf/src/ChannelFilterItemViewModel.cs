/*
 * One checkbox row of the channel filter, holding its checked and enabled flags; both setters
 * return early when the value is unchanged, so the view gets a change notification only when a
 * flag actually flips.
 */
using Caliburn.Micro;

namespace ElbeBex.Rdf
{
    public class ChannelFilterItemViewModel : PropertyChangedBase
    {
        private bool _isChecked;
        private bool _isEnabled;

        public ChannelFilterItemViewModel()
        {
            // Rows start enabled and unchecked.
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
