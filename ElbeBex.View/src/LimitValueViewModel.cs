/*
 * Turns two observed streams, nullable readings and RttLimits, into display strings and two
 * warning states. Each reading is stored and judged against the last limits, and each new limit
 * re-judges the stored reading, so the two streams may arrive in any order. A null on either
 * stream puts its side back to the UnknownFormatString placeholder and sets both states to
 * Unknown. Completion of either stream resets both sides.
 */
using System;
using System.Globalization;
using Caliburn.Micro;
using ElbeBex.Core.Common;
using ElbeBex.Core.Extentions;

namespace ElbeBex.View
{
    public class LimitValueViewModel : PropertyChangedBase, IObserver<double?>, IObserver<RttLimits>, IHaveDisplayName
    {
        private string _displayName;
        private OverflowState _minOverflow;
        private OverflowState _maxOverflow;
        private string _min;
        private string _value;
        private string _max;
        private string _toolTip;
        /// <summary>
        /// Null until the first non-null limits arrive. SetLimitsUnknown does not clear it, so
        /// readings after a null limit are still judged against the previous limits.
        /// </summary>
        private RttLimits _lastLimit;
        private double _lastValue;
        /// <summary>
        /// Tells a real reading apart from the default or a stale _lastValue. Only UpdateValue sets
        /// it, and SetValueUnknown clears it.
        /// </summary>
        private bool _valueKnown;
        private string _title;
        private string _description;
        
        public LimitValueViewModel()
        {
            // Set before the two resets below so that they write "?" into Value, Min and Max.
            // Changing it later only affects the next reset.
            UnknownFormatString = "?";
            SetValueUnknown();
            SetLimitsUnknown();
        }

        public RttLimits LastLimits => _lastLimit;
        
        /// <summary>
        /// Never null: it returns the last number received, or 0 before any, even while Value shows
        /// the unknown placeholder.
        /// </summary>
        public double? LastValue => _lastValue;

        private void UpdateLimits(RttLimits rttLimits)
        {
            _lastLimit = rttLimits;

            // An empty LimitFormatString prints the number with the invariant culture. Otherwise
            // the string is used as a string.Format pattern with the current culture, so "{0:F2}"
            // shows 1.5 with two decimals.
            Min = LimitFormatString.IsEmpty()
                        ? rttLimits.Min.ToString(CultureInfo.InvariantCulture)
                        : string.Format(LimitFormatString, rttLimits.Min);

            Max = LimitFormatString.IsEmpty()
                        ? rttLimits.Max.ToString(CultureInfo.InvariantCulture)
                        : string.Format(LimitFormatString, rttLimits.Max);

            // Re-judged against the last known value, so a limit change alone can move the state.
            if (_valueKnown)
                UpdateState(_lastValue, _lastLimit);
        }

        private void UpdateValue(double value)
        {
            _lastValue = value;
            _valueKnown = true;

            Value = ValueFormatString.IsEmpty()
                        ? value.ToString(CultureInfo.InvariantCulture)
                        : string.Format(ValueFormatString, value);

            UpdateState(_lastValue, _lastLimit);
        }

        /// <summary>
        /// Sets at most one side to Error or Warning and the other to Normal, and the first test
        /// that matches wins. With Min 0, Avg 50, Max 100 and OverflowPercent 0.1: 120 is a max
        /// Error, -1 a min Error, 3 a min Warning (below 5) and 97 a max Warning (above 95). The
        /// values 0, 50 and 100 are Normal on both sides, because the bounds themselves count as
        /// inside.
        /// </summary>
        private void UpdateState(double value, RttLimits limit)
        {
            // Without limits nothing can be judged, so both states stay as they were, which is
            // Unknown after construction.
            if (limit == null)
                return;

            if (value > limit.Max)
            {
                MaxOverflow = OverflowState.Error;
                MinOverflow = OverflowState.Normal;
                return;
            }

            if (value < limit.Min)
            {
                MaxOverflow = OverflowState.Normal;
                MinOverflow = OverflowState.Error;
                return;
            }

            // Lower warning edge: OverflowPercent of the span from Min to Avg, measured up from
            // Min. With OverflowPercent 0 the edge equals Min, and no min Warning is possible.
            var lessVal = Math.Abs(limit.Avg - limit.Min) * OverflowPercent + limit.Min;
            if (value > limit.Min && value < lessVal)
            {
                MaxOverflow = OverflowState.Normal;
                MinOverflow = OverflowState.Warning;
                return;
            }

            // Upper warning edge, mirrored: OverflowPercent of the span from Avg to Max, measured
            // down from Max.
            var maxVal = limit.Max - Math.Abs(limit.Avg - limit.Max) * OverflowPercent;
            if (value < limit.Max && value > maxVal)
            {
                MaxOverflow = OverflowState.Warning;
                MinOverflow = OverflowState.Normal;
                return;
            }

            MaxOverflow = OverflowState.Normal;
            MinOverflow = OverflowState.Normal;
        }

        public string DisplayName
        {
            get => _displayName;
            set
            {
                if (value == _displayName) return;
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        public string ToolTip
        {
            get => _toolTip;
            set
            {
                if (value == _toolTip) return;
                _toolTip = value;
                NotifyOfPropertyChange(() => ToolTip);
            }
        }

        public OverflowState MinOverflow
        {
            get => _minOverflow;
            set
            {
                if (Equals(value, _minOverflow)) return;
                _minOverflow = value;
                NotifyOfPropertyChange(() => MinOverflow);
            }
        }

        public OverflowState MaxOverflow
        {
            get => _maxOverflow;
            set
            {
                if (Equals(value, _maxOverflow)) return;
                _maxOverflow = value;
                NotifyOfPropertyChange(() => MaxOverflow);
            }
        }

        public string ValueFormatString { get; set; }

        public string LimitFormatString { get; set; }

        public string UnknownFormatString { get; set; }

        public string Title
        {
            get => _title;
            private set
            {
                if (value == _title) return;
                _title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        public string Description
        {
            get => _description;
            private set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public double OverflowPercent { get; set; }
        
        public string Min
        {
            get => _min;
            private set
            {
                if (value == _min) return;
                _min = value;
                NotifyOfPropertyChange(() => Min);
            }
        }

        public string Value
        {
            get => _value;
            private set
            {
                if (value == _value) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public string Max
        {
            get => _max;
            private set
            {
                if (value == _max) return;
                _max = value;
                NotifyOfPropertyChange(() => Max);
            }
        }

        /// <summary>
        /// Keeps _lastValue but clears _valueKnown, so a later limit change does not re-judge the
        /// old reading.
        /// </summary>
        private void SetValueUnknown()
        {
            _valueKnown = false;
            Value = UnknownFormatString;
            MaxOverflow = OverflowState.Unknown;
            MinOverflow = OverflowState.Unknown;
        }

        private void SetLimitsUnknown()
        {
            Max = UnknownFormatString;
            Min = UnknownFormatString;
            MaxOverflow = OverflowState.Unknown;
            MinOverflow = OverflowState.Unknown;
        }

        #region IObserver

        #region IObserver<double?>

        public void OnNext(double? value)
        {
            if (value != null)
                UpdateValue(value.Value);
            else
                SetValueUnknown();
        }

        #endregion
        
        #region IObserver<RttLimits>

        public void OnNext(RttLimits value)
        {
            if (value != null)
                UpdateLimits(value);
            else
                SetLimitsUnknown();
        }

        /// <summary>
        /// Errors are ignored, and the displayed strings and states stay as they were.
        /// </summary>
        void IObserver<RttLimits>.OnError(Exception error)
        {
        }

        /// <summary>
        /// Completion of the limits stream resets the reading as well as the limits.
        /// </summary>
        void IObserver<RttLimits>.OnCompleted()
        {
            SetValueUnknown();
            SetLimitsUnknown();
        }

        #endregion

        #region IObserver

        void IObserver<double?>.OnError(Exception error)
        {
        }

        /// <summary>
        /// Completion of the reading stream likewise resets both sides.
        /// </summary>
        void IObserver<double?>.OnCompleted()
        {
            SetValueUnknown();
            SetLimitsUnknown();
        }

        #endregion

        #endregion
    }
}
