/*
 * Holds an on/off value for a key-value row and reports user changes through OnSwitchChanged.
 * IsSwitchedOn always raises property change, but it emits on the subject only while
 * IsInternalChanged is false. This lets derived classes load a value from a model without it
 * looking like user input. Closing the screen disposes the subject.
 */
using System;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Subjects;

namespace ElbeBex.Mds
{
    public class SliderViewModel : KeyValueScreenBaseViewModel, ICanDisable
    {
        /// <summary>
        /// Set to true only around programmatic writes to IsSwitchedOn; if it were left true, every
        /// later change would go unreported.
        /// </summary>
        protected bool IsInternalChanged = false;

        private readonly Subject<bool> _switchSubject = new Subject<bool>();

        private bool _isSwitchedOn;
        private bool _isEnabled = true;

        public bool IsSwitchedOn
        {
            get => _isSwitchedOn;
            set
            {
                if (value == _isSwitchedOn)
                {
                    return;
                }

                _isSwitchedOn = value;
                NotifyOfPropertyChange(() => IsSwitchedOn);

                if (IsInternalChanged)
                {
                    return;
                }

                _switchSubject.OnNext(_isSwitchedOn);
            }
        }

        public IObservable<bool> OnSwitchChanged => _switchSubject;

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
            _switchSubject.Dispose();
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
    }
}
