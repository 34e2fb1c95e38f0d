/*
 * Base view model for antenna displays. In the designer, the constructor starts a one-second
 * Reactive timer that calls DesignModeTick, so previews show changing values. At run time no timer
 * is created, and derived classes are driven only through Update and SetAllToUnknown. IsBusy is a
 * change-notifying flag, and ConvertEnums maps alarm states to display states.
 */
using System;
using System.Reactive.Linq;
using Caliburn.Micro;

namespace ElbeBex.Rdf
{
    public abstract class RdfAntennViewModelBase : Screen
    {
        private bool _isBusy;
        /// <summary>
        /// Called once per second, and only in design mode, with the same Random instance on every
        /// tick.
        /// </summary>
        protected abstract void DesignModeTick(Random random);
        public abstract void SetAllToUnknown();
        public abstract void Update(IRdfSelfControlData state);

        protected RdfAntennViewModelBase()
        {
            if (Execute.InDesignMode)
            {
                // One Random instance is shared by all ticks rather than being created on each
                // call.
                var r = new Random();
                // The first tick fires one second after construction, and later ticks follow every
                // second.
                Observable.Timer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1)).Subscribe(_ =>
                {
                    DesignModeTick(r);
                });
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // Assigning the current value returns early, so bindings get no change
                // notification for it.
                if (value.Equals(_isBusy)) return;
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        #region Сопоставление свойств

        /// <summary>
        /// None maps to Unknown and the other three names map one to one. Any value outside these
        /// four cases throws ArgumentOutOfRangeException.
        /// </summary>
        protected RdfStateEnum ConvertEnums(RdfAlarmStateEnum refChan)
        {
            switch (refChan)
            {
                case RdfAlarmStateEnum.Normal:
                    return RdfStateEnum.Normal;
                case RdfAlarmStateEnum.Warning:
                    return RdfStateEnum.Warning;
                case RdfAlarmStateEnum.Error:
                    return RdfStateEnum.Error;
                case RdfAlarmStateEnum.None:
                    return RdfStateEnum.Unknown;
                default:
                    throw new ArgumentOutOfRangeException("refChan");
            }
        }

        #endregion
    }
}
