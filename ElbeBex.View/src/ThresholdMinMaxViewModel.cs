/*
 * Extends the numeric tile with warning and error limits, observing both the value stream and a
 * stream of ThresholdValueLimits. Either kind of update ends in UpdateLimits. That method formats
 * the four limits into text and classifies the latest value against the latest limits into
 * ValueState. A missing value or missing limits gives Unknown, and missing limits also show "---"
 * for every limit. An optional edit callback, when given, enables CanEdit and is called by Edit
 * with this instance.
 */
using System;
using System.Linq.Expressions;
using Caliburn.Micro;

namespace ElbeBex.View
{
	public class ThresholdMinMaxViewModel : SimpleDigitViewModel, IObserver<ThresholdValueLimits>
	{
        private readonly Action<ThresholdMinMaxViewModel> _edit;
        private ValueOverflowState _valueState;

        /// <summary>
        /// Null until limits arrive; UpdateLimits reads it on every value update.
        /// </summary>
        public ThresholdValueLimits LastLimits;

        public ThresholdMinMaxViewModel(string valueFormat, string limitsFormat, Action<ThresholdMinMaxViewModel> edit) : base(valueFormat)
        {
            _edit = edit;

            // CanEdit follows Caliburn.Micro's Can-prefix convention, so it enables or disables
            // the Edit action in the view.
            if (_edit != null)
            {
                CanEdit = true;
            }

            LimitsFormat = limitsFormat;

        }

        public string LimitsFormat { get; set; }

		public ValueOverflowState ValueState
		{
			get { return _valueState; }
			set
			{
				if (Equals(value, _valueState)) return;
				_valueState = value;
				NotifyOfPropertyChange(() => ValueState);
			}
		}
        private string _minErrorStringValue;

        public string MinErrorStringValue
        {
            get { return _minErrorStringValue; }
            set
            {
                if (value == _minErrorStringValue) return;
                _minErrorStringValue = value;
                NotifyOfPropertyChange(() => MinErrorStringValue);
            }
        }
        private string _maxErrorStringValue;

        public string MaxErrorStringValue
        {
            get { return _maxErrorStringValue; }
            set
            {
                if (value == _maxErrorStringValue) return;
                _maxErrorStringValue = value;
                NotifyOfPropertyChange(() => MaxErrorStringValue);
            }
        }
        private string _minWarningStringValue;

        public string MinWarningStringValue
        {
            get { return _minWarningStringValue; }
            set
            {
                if (value == _minWarningStringValue) return;
                _minWarningStringValue = value;
                NotifyOfPropertyChange(() => MinWarningStringValue);
            }
        }
        private string _maxWarningStringValue;

        public string MaxWarningStringValue
        {
            get { return _maxWarningStringValue; }
            set
            {
                if (value == _maxWarningStringValue) return;
                _maxWarningStringValue = value;
                NotifyOfPropertyChange(() => MaxWarningStringValue);
            }
        }

        private bool _canEdit;
        private const string UnknownThresholds = "---";

        public bool CanEdit
        {
            get { return _canEdit; }
            set
            {
                if (value.Equals(_canEdit)) return;
                _canEdit = value;
                NotifyOfPropertyChange(() => CanEdit);
            }
        }

        public void Edit()
        {
            if (_edit != null)
                _edit.Invoke(this);
        }

        /// <summary>
        /// Re-classifies each new value against the limits already held.
        /// </summary>
        public override void OnNext(double? value)
	    {
	        base.OnNext(value);
            UpdateLimits();
	    }

	    /// <summary>
	    /// The base constructor calls OnNext before LimitsFormat is assigned. That first call finds
	    /// LastLimits null and returns before any formatting, so LimitsFormat is not needed at that
	    /// point.
	    /// </summary>
	    protected virtual void UpdateLimits()
	    {

            if (LastLimits == null)
            {
                MinErrorStringValue = UnknownThresholds;
                MaxErrorStringValue = UnknownThresholds;
                MinWarningStringValue = UnknownThresholds;
                MaxWarningStringValue = UnknownThresholds;
                ValueState = ValueOverflowState.Unknown;
                return;
            }

            MinErrorStringValue = string.Format(LimitsFormat, LastLimits.ErrorMin);
            MaxErrorStringValue = string.Format(LimitsFormat, LastLimits.ErrorMax);
            MinWarningStringValue = string.Format(LimitsFormat, LastLimits.WarningMin);
            MaxWarningStringValue = string.Format(LimitsFormat, LastLimits.WarningMax);

            // The checks are separate ifs; for any number and ordered limits exactly one of them
            // matches. Example with limits (0, 10), where warning and error bounds coincide: 10 is
            // MaxError, 5 is Normal, and 0 is MinError because 0 > 0 fails the MinWarning test.
            if (LastValue != null)
            {
                // Bounds on the outer side are inclusive: a value equal to ErrorMax is an error
                // and one equal to WarningMax is a warning; the lower bounds likewise use <=.
                if (LastValue.Value >= LastLimits.ErrorMax)
                {
                    ValueState = ValueOverflowState.MaxError;
                }
                if (LastValue.Value < LastLimits.ErrorMax && LastValue.Value >= LastLimits.WarningMax)
                {
                    ValueState = ValueOverflowState.MaxWarning;
                }
                if (LastValue.Value < LastLimits.WarningMax && LastValue.Value > LastLimits.WarningMin)
                {
                    ValueState = ValueOverflowState.Normal;
                }
                if (LastValue.Value <= LastLimits.WarningMin && LastValue.Value > LastLimits.ErrorMin)
                {
                    ValueState = ValueOverflowState.MinWarning;
                }
                if (LastValue.Value <= LastLimits.ErrorMin)
                {
                    ValueState = ValueOverflowState.MinError;
                }
            }
            else
            {
                ValueState = ValueOverflowState.Unknown;
            }
	    }

        public void SetThresholdUnknown()
        {
            // The cast selects the ThresholdValueLimits overload; a bare null would also match
            // OnNext(double?) and the call would not compile.
            OnNext((ThresholdValueLimits)null);
        }


        public void OnNext(ThresholdValueLimits value)
        {
            // Stored before UpdateLimits so the new limits apply to the current LastValue without
            // waiting for the next value.
            LastLimits = value;
            UpdateLimits();
        }
    }
}
