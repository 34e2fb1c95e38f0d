/*
 * Two-state button screen: each Click flips IsPressed and then publishes the new state on OnClick,
 * while setting IsPressed directly only notifies the view. IsInProgress and IsEnabled are flags
 * for the view, and closing the screen disposes the click stream.
 */
using System;
using System.Reactive.Subjects;
using System.Windows;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    /// <summary>
    /// вьюха с двухпозиционной кнопкой
    /// </summary>
    public class ToggleButtonViewModel : ScreenWithEvents, ICanDisable
    {
        private bool _isPressed;
        private readonly Subject<bool> _clickSubject = new Subject<bool>();
        private bool _isEnabled = true;
        private bool _isInProgress;
        
        /// <summary>
        /// не нажата или нажата
        /// </summary>
        public bool IsPressed
        {
            get { return _isPressed; }
            set
            {
                if (value == _isPressed) return;
                _isPressed = value;
                NotifyOfPropertyChange(() => IsPressed);
            }
        }
        
        /// <summary>
        /// Not changed anywhere in this class; it only stores the flag and notifies.
        /// </summary>
        public bool IsInProgress
        {
            get { return _isInProgress; }
            set
            {
                if (value == _isInProgress) return;
                _isInProgress = value;
                NotifyOfPropertyChange(() => IsInProgress);
            }
        }

        /// <summary>
        /// Emits only from Click; the generic subclass's Update sets IsPressed without emitting.
        /// </summary>
        public IObservable<bool> OnClick
        {
            get { return _clickSubject; }
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // Dispose runs only on a real close, after the base deactivation.
            if (close) Dispose();
        }

        /// <summary>
        ///     Обратная связь
        /// </summary>
        private void Dispose()
        {
            _clickSubject.Dispose();
        }

        /// <summary>
        /// Данные о нажатии на кнопку
        /// </summary>
        /// <remarks>Для реализации нажатия кнопки</remarks>
        public virtual void Click()
        {
            // The flip happens before publishing, so subscribers receive the new state: clicking
            // an unpressed button sends true.
            IsPressed = !IsPressed;
            _clickSubject.OnNext(IsPressed);
        }
        

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }
    }
}
