/*
 * Turns a stream of kit states into four bindable flags for a view. An upstream source pushes
 * KitStateEnum values into OnNext, which sets IsVisible, IsActive, IsReserve and IsOff. Each
 * setter raises a property change only when the value actually differs. For every handled state
 * exactly one of IsActive, IsReserve and IsOff ends up true.
 */
using System;
using System.Reactive.Subjects;
using Caliburn.Micro;
using Net.Services.Rcu;

namespace ElbeBex.RcuV2
{
    public class KitStateViewModel : PropertyChangedBase, IObserver<KitStateEnum>
    {
        private readonly Subject<KitStateEnum> _subject = new Subject<KitStateEnum>();
        private bool _isVisible;
        private bool _isActive;
        private bool _isReserve;
        private bool _isOff;



        #region Bindings

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Skipping equal values means a repeated state from the source produces no change
                // notifications.
                if (value == _isVisible) return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (value == _isActive) return;
                _isActive = value;
                NotifyOfPropertyChange(() => IsActive);
            }
        }

        public bool IsReserve
        {
            get { return _isReserve; }
            set
            {
                if (value == _isReserve) return;
                _isReserve = value;
                NotifyOfPropertyChange(() => IsReserve);
            }
        }

        public bool IsOff
        {
            get { return _isOff; }
            set
            {
                if (value == _isOff) return;
                _isOff = value;
                NotifyOfPropertyChange(() => IsOff);
            }
        }
        #endregion

        public KitStateViewModel()
        {
        }

        

        public void OnNext(KitStateEnum value)
        {

            // Each case assigns all four flags, so the result depends only on the current state
            // and not on earlier ones; IsVisible is set true in every handled case, and nothing
            // here sets it false.
            switch (value)
            {
                case KitStateEnum.NotPresent:

                    IsVisible = true;
                    IsActive = false;
                    IsReserve = false;
                    IsOff = true;

                    break;
                case KitStateEnum.On:

                    IsVisible = true;
                    IsActive = true;
                    IsReserve = false;
                    IsOff = false;


                    break;
                case KitStateEnum.Reserve:
                    IsVisible = true;
                    IsActive = false;
                    IsReserve = true;
                    IsOff = false;

                    break;
                default:
                    // A state outside the three handled ones throws from OnNext before any flag is
                    // assigned, so the flags keep their previous values and the exception reaches
                    // whatever is pushing values into this observer.
                    throw new ArgumentOutOfRangeException("value", value, null);
            }
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}
