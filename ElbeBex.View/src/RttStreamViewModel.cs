/*
 * Presents one IRttStream as bindable text. The constructor copies the title and description,
 * subscribes to the value, state and limit streams, and then pushes the last known limits and
 * value so the display is filled before the next emission. Numbers become strings through the
 * stream's format strings, and the stream's overflow state is split into separate flags for the
 * lower and the upper limit. Dispose passes disposal on to the wrapped stream.
 */
using System;
using System.Globalization;
using Caliburn.Micro;
using ElbeBex.Core.Common;
using ElbeBex.Core.Extentions;

namespace ElbeBex.View
{
    /// <summary>
    /// Min, Value and Max have private setters, so only the stream callbacks change them; each
    /// setter raises a change only when the value differs.
    /// </summary>
    public class RttStreamViewModel : PropertyChangedBase, IHaveDisplayName, IDisposable
    {
        private readonly IRttStream _stream;
        private string _displayName;
        private OverflowState _minOverflow;
        private OverflowState _maxOverflow;
        private string _min;
        private string _value;
        private string _max;
        private string _toolTip;

        /// <summary>
        /// The stream must be non-null, since its Title, Description and streams are read right
        /// away.
        /// </summary>
        public RttStreamViewModel(IRttStream stream)
        {
            _stream = stream;
            DisplayName = stream.Title;
            ToolTip = stream.Description;
            // The subscription results are discarded, so Dispose disposes only the stream itself.
            _stream.ValueStraem.Subscribe(UpdateValue);
            _stream.StateStream.Subscribe(UpdateState);
            _stream.LimitsStream.Subscribe(UpdateLimits);
            // Limits are pushed only when present, so Min and Max stay null until limits arrive;
            // the last value is pushed in every case.
            if (_stream.LastLimits != null)
            {
                UpdateLimits(_stream.LastLimits);
            }
            UpdateValue(_stream.LastValue);
        }

        public IRttStream Stream => _stream;

        private void UpdateLimits(RttLimits rttLimits)
        {
            // With an empty format string the number is written invariantly, so 12.5 gives "12.5";
            // otherwise string.Format applies the format with the current culture, so "{0:F1}"
            // turns 12.53 into "12.5" or "12,5" depending on culture.
            Min = _stream.LimitFormatString.IsEmpty() ? rttLimits.Min.ToString(CultureInfo.InvariantCulture) : string.Format(_stream.LimitFormatString, rttLimits.Min);
            Max = _stream.LimitFormatString.IsEmpty() ? rttLimits.Max.ToString(CultureInfo.InvariantCulture) : string.Format(_stream.LimitFormatString, rttLimits.Max);
        }

        private void UpdateState(RttStreamOverflowState rttStreamOverflowState)
        {
            // MinError and MinWarning flag the lower limit, the Max variants flag the upper one, and
            // Normal clears both.
            switch (rttStreamOverflowState)
            {
                case RttStreamOverflowState.MinError:
                    MaxOverflow = OverflowState.Normal;
                    MinOverflow = OverflowState.Error;
                    break;
                case RttStreamOverflowState.MinWarning:
                    MaxOverflow = OverflowState.Normal;
                    MinOverflow = OverflowState.Warning;
                    break;
                case RttStreamOverflowState.Normal:
                    MaxOverflow = OverflowState.Normal;
                    MinOverflow = OverflowState.Normal;
                    break;
                case RttStreamOverflowState.MaxWarning:
                    MaxOverflow = OverflowState.Warning;
                    MinOverflow = OverflowState.Normal;
                    break;
                case RttStreamOverflowState.MaxError:
                    MaxOverflow = OverflowState.Error;
                    MinOverflow = OverflowState.Normal;
                    break;
                // Unknown also replaces the displayed value with "?", which stays until the next
                // value arrives.
                case RttStreamOverflowState.Unknown:
                    Value = "?";
                    MaxOverflow = OverflowState.Unknown;
                    MinOverflow = OverflowState.Unknown;
                    break;
                default:
                    // Any other enum value throws from inside the subscription callback.
                    throw new ArgumentOutOfRangeException(nameof(rttStreamOverflowState));
            }
        }

        private void UpdateValue(double value)
        {
            // Same rule as for the limits, using ValueFormatString: empty gives invariant text,
            // otherwise string.Format with the current culture.
            Value = _stream.ValueFormatString.IsEmpty() ? value.ToString(CultureInfo.InvariantCulture) : string.Format(_stream.ValueFormatString, value);
        }


        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (value == _displayName)
                {
                    return;
                }
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        public string ToolTip
        {
            get { return _toolTip; }
            set
            {
                if (value == _toolTip)
                {
                    return;
                }
                _toolTip = value;
                NotifyOfPropertyChange(() => ToolTip);
            }
        }

        /// <summary>
        /// Only the stream is disposed; the property values keep their last state.
        /// </summary>
        public void Dispose()
        {
            _stream.Dispose();
        }

        /// <summary>
        /// Set from UpdateState; the Equals guard keeps a repeated state from raising another
        /// change.
        /// </summary>
        public OverflowState MinOverflow
        {
            get { return _minOverflow; }
            set
            {
                if (Equals(value, _minOverflow))
                {
                    return;
                }
                _minOverflow = value;
                NotifyOfPropertyChange(() => MinOverflow);
            }
        }

        public OverflowState MaxOverflow
        {
            get { return _maxOverflow; }
            set
            {
                if (Equals(value, _maxOverflow))
                {
                    return;
                }
                _maxOverflow = value;
                NotifyOfPropertyChange(() => MaxOverflow);
            }
        }

        public string Min
        {
            get { return _min; }
            private set
            {
                if (value == _min)
                {
                    return;
                }
                _min = value;
                NotifyOfPropertyChange(() => Min);
            }
        }

        public string Value
        {
            get { return _value; }
            private set
            {
                if (value == _value)
                {
                    return;
                }
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public string Max
        {
            get { return _max; }
            private set
            {
                if (value == _max)
                {
                    return;
                }
                _max = value;
                NotifyOfPropertyChange(() => Max);
            }
        }
    }
}
