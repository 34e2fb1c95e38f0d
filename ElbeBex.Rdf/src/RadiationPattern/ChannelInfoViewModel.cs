/*
 * Holds one channel's settings as a bindable screen whose caption shows the channel number and
 * frequency in megahertz. Values come from a channel config, first in the constructor and later
 * through Update, which only accepts a config with the same Index. Each setter raises a change
 * notification only when the value really changes. The Frequency and ChannelNumber setters also
 * rebuild the caption. Update clears IsSignalExist when the frequency, bound or north correction
 * change.
 */
using System;
using System.Linq.Expressions;
using Caliburn.Micro;
using Net.Services.Rdf.RadiationPattern;

namespace ElbeBex.Rdf.RadiationPattern
{
    public class ChannelInfoViewModel : Screen
    {
        /// <summary>
        /// Used only by Update's reset check, e.g. 12.00005 against 12.0 differs by 0.00005 and
        /// counts as unchanged.
        /// </summary>
        private const double Tolerance = 0.0001;
        private int _frequency;
        private int _bound;
        private int _channelNumber;
        private double _correctionToTheNorth;
        private bool _isSignalExist;
        private bool _isBearing;
        private double? _backDirection;

        public ChannelInfoViewModel()
        {
            // All fields are still at their defaults here, so the caption reads with channel 0 and
            // 0 MHz.
            DisplayName = String.Format("Канал {0}. {1} МГц", ChannelNumber, Frequency / 1000000.0);
        }

        /// <summary>
        /// Only setters that see a change build the caption, so with a zero frequency and a zero
        /// channel number none is set here.
        /// </summary>
        public ChannelInfoViewModel(RdfChannelConfig channelConfig)
        {
            Frequency = channelConfig.Frequency;
            Bound = channelConfig.Bound;
            ChannelNumber = channelConfig.ChannelNumber;
            CorrectionToTheNorth = channelConfig.CorrectionToTheNorth;
            Index = channelConfig.Index;
            IsSignalExist = false;
            IsBearing = false;
            BackDirection = 0;
        }

        /// <summary>
        /// Set only by the constructor; Update uses it to ignore configs for another channel.
        /// </summary>
        public int Index { get; }

        public bool IsSignalExist
        {
            get { return _isSignalExist; }
            set
            {
                if (value == _isSignalExist) return;
                _isSignalExist = value;
                NotifyOfPropertyChange(() => IsSignalExist);
            }
        }

        public int Frequency
        {
            get { return _frequency; }
            set
            {
                if (value == _frequency) return;
                _frequency = value;
                // Dividing by 1,000,000 gives the megahertz shown, e.g. 145500000 becomes 145.5.
                DisplayName = String.Format("Канал {0}. {1} МГц", ChannelNumber, _frequency / 1000000.0);
                NotifyOfPropertyChange(() => Frequency);
            }
        }

        public int Bound
        {
            get { return _bound; }
            set
            {
                if (value == _bound) return;
                _bound = value;
                NotifyOfPropertyChange(() => Bound);
            }
        }

        public int ChannelNumber
        {
            get { return _channelNumber; }
            set
            {
                if (value == _channelNumber) return;
                _channelNumber = value;
                DisplayName = String.Format("Канал {0}. {1} МГц", _channelNumber, Frequency / 1000000.0);
                NotifyOfPropertyChange(() => ChannelNumber);
            }
        }

        public double CorrectionToTheNorth
        {
            get { return _correctionToTheNorth; }
            set
            {
                if (value.Equals(_correctionToTheNorth)) return;
                _correctionToTheNorth = value;
                NotifyOfPropertyChange(() => CorrectionToTheNorth);
            }
        }

        public bool IsBearing
        {
            get { return _isBearing; }
            set
            {
                if (value == _isBearing) return;
                _isBearing = value;
                NotifyOfPropertyChange(() => IsBearing);
            }
        }

        public double? BackDirection
        {
            get { return _backDirection; }
            set
            {
                // Static Equals compares the nullable values, so null equals null.
                if (Equals(value, _backDirection)) return;
                _backDirection = value;
                NotifyOfPropertyChange(() => BackDirection);
            }
        }

        public void Update(RdfChannelConfig channelConfig)
        {
            if (Index != channelConfig.Index) return;
            // A change of channel number alone keeps the signal flag.
            if (Frequency != channelConfig.Frequency ||
                Bound != channelConfig.Bound ||
                !(Math.Abs(CorrectionToTheNorth - channelConfig.CorrectionToTheNorth) < Tolerance))
                IsSignalExist = false;
            Frequency = channelConfig.Frequency;
            Bound = channelConfig.Bound;
            ChannelNumber = channelConfig.ChannelNumber;
            CorrectionToTheNorth = channelConfig.CorrectionToTheNorth;
            // Set here as well, so the caption is written even when none of the setters above saw
            // a change.
            DisplayName = String.Format("Канал {0}. {1} МГц", ChannelNumber, Frequency / 1000000.0);
        }
    }
}
