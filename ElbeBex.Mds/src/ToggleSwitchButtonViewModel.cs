/*
 * Wraps a ToggleButtonViewModel in a key-value row, makes this row the button's Parent and mirrors
 * the row's enabled state onto the button. IsEnabled starts true, and a change is copied to Button
 * before the row raises its own notification.
 */
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ElbeBex.Mds
{
    public class ToggleSwitchButtonViewModel : KeyValueScreenBaseViewModel, ICanDisable
    {
        private bool _isEnabled = true;

        public ToggleButtonViewModel Button { get; } = new ToggleButtonViewModel();

        public ToggleSwitchButtonViewModel()
        {
            Button.Parent = this;
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (value == _isEnabled)
                {
                    return;
                }

                _isEnabled = value;
                Button.IsEnabled = _isEnabled;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }
    }
}
