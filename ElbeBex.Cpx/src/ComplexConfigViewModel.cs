/*
 * Holds the complex-wide timing and reserve settings while they are edited, and exchanges them
 * with the Params of a ComplexInfo. UpdateValues loads a device record, turning integer
 * milliseconds into seconds rounded to three places, and SerializeTo writes the values back,
 * multiplying by 1000 and casting to int. Each property setter ignores a value equal to the
 * current one and otherwise raises a change notification, so bound controls refresh only on real
 * changes. The class is exported as a non-shared MEF part, so each import gets its own instance.
 */
namespace ElbeBex.Cpx
{
    using System;
    using System.ComponentModel.Composition;
    using System.Reactive.Subjects;
    using System.Windows;

    using ElbeBex.Core;
    using ElbeBex.UrbNet;

    using Caliburn.Micro;

    using ElbeBex.View;

    /// <summary>
    /// With NonShared creation, the importing constructor of ComplexWindowViewModel receives a
    /// fresh instance for every window instead of a shared one.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ComplexConfigViewModel : Screen
    {
        /// <summary>
        /// The delay fields hold seconds, while the device record holds whole milliseconds;
        /// UpdateValues and SerializeTo convert between the two.
        /// </summary>
        private double _powerOnDelay;
        private double _unknowStateDelay;
        private double _firstKspDelay;
        private double _lastWishDelay;
        private double _notReadyDelay;
        private bool _isColdReserve;
        private bool _reuseFailKit;
        private bool _canFillByDefault;

        /// <summary>
        /// Backs OnDefaultParamsChanegd, which exposes it only as IObservable, so outside code can
        /// subscribe to it but cannot publish into it.
        /// </summary>
        private readonly Subject<ComplexInfo> _defaultsChanged = new Subject<ComplexInfo>();

        public ComplexConfigViewModel()
        {
        }

        public bool ReuseFailKit
        {
            get
            {
                return _reuseFailKit;
            }

            set
            {
                // The guard stops a binding that writes back the value it just read from raising a
                // second PropertyChanged.
                if (value.Equals(_reuseFailKit))
                {
                    return;
                }

                _reuseFailKit = value;
                NotifyOfPropertyChange(() => ReuseFailKit);
            }
        }

        public bool IsColdReserve
        {
            get
            {
                return _isColdReserve;
            }

            set
            {
                if (value.Equals(_isColdReserve))
                {
                    return;
                }

                _isColdReserve = value;
                NotifyOfPropertyChange(() => IsColdReserve);
            }
        }

        public double PowerOnDelay
        {
            get
            {
                return _powerOnDelay;
            }

            set
            {
                // Rounds to three decimals before the equality check, so a set of 1.2344 stores
                // 1.234, and a later set of 1.2341 also rounds to 1.234 and raises no
                // notification.
                value = Math.Round(value, 3);

                if (value.Equals(_powerOnDelay))
                {
                    return;
                }

                _powerOnDelay = value;
                NotifyOfPropertyChange(() => PowerOnDelay);
            }
        }

        public double UnknowStateDelay
        {
            get
            {
                return _unknowStateDelay;
            }

            set
            {
                // Unlike PowerOnDelay, this setter does no rounding, so any sub-millisecond
                // fraction stays here until SerializeTo drops it with its int cast.
                if (value.Equals(_unknowStateDelay))
                {
                    return;
                }

                _unknowStateDelay = value;
                NotifyOfPropertyChange(() => UnknowStateDelay);
            }
        }

        public double FirstKspDelay
        {
            get
            {
                return _firstKspDelay;
            }

            set
            {
                if (value.Equals(_firstKspDelay))
                {
                    return;
                }

                _firstKspDelay = value;
                NotifyOfPropertyChange(() => FirstKspDelay);
            }
        }

        public double LastWishDelay
        {
            get
            {
                return _lastWishDelay;
            }

            set
            {
                if (value.Equals(_lastWishDelay))
                {
                    return;
                }

                _lastWishDelay = value;
                NotifyOfPropertyChange(() => LastWishDelay);
            }
        }

        public double NotReadyDelay
        {
            get
            {
                return _notReadyDelay;
            }

            set
            {
                if (value.Equals(_notReadyDelay))
                {
                    return;
                }

                _notReadyDelay = value;
                NotifyOfPropertyChange(() => NotReadyDelay);
            }
        }
        
        /// <summary>
        /// Converts device milliseconds to seconds, e.g. 1500 becomes 1.5. Any reserve type other
        /// than Cold shows as not cold reserve.
        /// </summary>
        public void UpdateValues(ComplexInfo par)
        {
            ReuseFailKit = par.Params.ReuseFailedKit;
            IsColdReserve = par.Params.Reserve.Value == ReservTypeEnum.Cold;
            PowerOnDelay = Math.Round(par.Params.PowerOnDelay / 1000.0, 3);
            UnknowStateDelay = Math.Round(par.Params.UnknowStateDelay / 1000.0, 3);
            FirstKspDelay = Math.Round(par.Params.FirstKspDelay / 1000.0, 3);
            LastWishDelay = Math.Round(par.Params.LastWishDelay / 1000.0, 3);
            NotReadyDelay = Math.Round(par.Params.NotReadyDelay / 1000.0, 3);
        }

        /// <summary>
        /// Writes into par.Params in place and leaves every other field of par as it was, which is
        /// why SaveToDevice reads the device record before calling this.
        /// </summary>
        public void SerializeTo(ComplexInfo par)
        {
            par.Params.ReuseFailedKit = ReuseFailKit;
            // Cold reserve maps to Cold; otherwise the reserve is always written as Hot.
            par.Params.Reserve.Value = IsColdReserve ? ReservTypeEnum.Cold : ReservTypeEnum.Hot;
            // The int cast truncates toward zero and does not round: an UnknowStateDelay of 0.0015
            // s gives 1.5 ms and is written as 1.
            par.Params.PowerOnDelay = (int)(PowerOnDelay * 1000);
            par.Params.UnknowStateDelay = (int)(UnknowStateDelay * 1000);
            par.Params.FirstKspDelay = (int)(FirstKspDelay * 1000);
            par.Params.FirstKspDelay = (int)(FirstKspDelay * 1000);
            par.Params.LastWishDelay = (int)(LastWishDelay * 1000);
            par.Params.NotReadyDelay = (int)(NotReadyDelay * 1000);
        }

        /// <summary>
        /// A notifying flag with the same equality guard as the other properties.
        /// </summary>
        public bool CanFillByDefault
        {
            get
            {
                return _canFillByDefault;
            }

            set
            {
                if (value.Equals(_canFillByDefault))
                {
                    return;
                }

                _canFillByDefault = value;
                NotifyOfPropertyChange(() => CanFillByDefault);
            }
        }
      
        /// <summary>
        /// Read-only view of _defaultsChanged for subscribers.
        /// </summary>
        public IObservable<ComplexInfo> OnDefaultParamsChanegd =>
            this._defaultsChanged;
    }
}
