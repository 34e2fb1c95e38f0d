/*
 * Holds the checked and enabled state of a key-value checkbox row and pushes each real change of
 * IsChecked to subscribers of OnChecked. Setting either property to its current value does
 * nothing, so no event or notification fires. Closing the screen through OnDeactivate disposes the
 * subject behind OnChecked.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Subjects;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class CheckBoxViewModel : KeyValueScreenBaseViewModel, ICanDisable
    {
        private readonly Subject<bool> _onChecked = new Subject<bool>();

        private bool _isChecked;
        private bool _isEnabled;

        public virtual bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (value == _isChecked)
                {
                    return;
                }

                _isChecked = value;
                // Subscribers of OnChecked are told before the view gets its property-change
                // notification.
                _onChecked.OnNext(_isChecked);
                NotifyOfPropertyChange(() => IsChecked);
            }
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
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        public IObservable<bool> OnChecked => _onChecked;

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);

            if (close)
            {
                Dispose();
            }
        }

        private void Dispose()
        {
            _onChecked.Dispose();
        }
    }
}
