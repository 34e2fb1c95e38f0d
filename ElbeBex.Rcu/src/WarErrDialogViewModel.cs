/*
 * Dialog view model for editing the minimum warning and error thresholds, starting from the
 * WarningMin and ErrorMin of the given limits. Two validation rules tie the values together:
 * MinWarn must lie between MinErr and the absolute maximum, and MinErr between the absolute
 * minimum and MinWarn. Ok builds a new Result and closes with true. Cancel closes with false and
 * leaves Result as the limits passed in.
 */
using System;
using ElbeBex.View;

namespace ElbeBex.Rcu
{
    public class WarErrDialogViewModel : SceenWithValidation
    {
        private readonly ThresholdValueLimits _limits;
        private double _minWarn;
        private double _minErr;
        private string _message;
        private double _absoluteMin;
        private double _absoluteMax;

        public WarErrDialogViewModel(ThresholdValueLimits limits)
        {
            _limits = limits;
            _absoluteMin = double.MinValue;
            _absoluteMax = double.MaxValue;
            MinWarn = limits.WarningMin;
            MinErr = limits.ErrorMin;
            // The bounds are lambdas, so each rule reads the other value at validation time. For
            // example, with MinErr at 5, a MinWarn of 3 lies outside its range.
            Validate(() => MinWarn, Validators.Range(()=>MinErr, ()=>_absoluteMax));
            Validate(() => MinErr, Validators.Range(()=>_absoluteMin, ()=>MinWarn));
            Result = _limits;
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (value == _message) return;
                _message = value;
                NotifyOfPropertyChange(()=>Message);
            }
        }

        public ThresholdValueLimits Result { get; private set; }

        public double MinErr
        {
            get { return _minErr; }
            set
            {
                if (value.Equals(_minErr)) return;
                _minErr = value;
                NotifyOfPropertyChange(()=>MinErr);
            }
        }

        public double MinWarn
        {
            get { return _minWarn; }
            set
            {
                if (value.Equals(_minWarn)) return;
                _minWarn = value;
                NotifyOfPropertyChange(()=>MinWarn);
            }
        }

        public void Ok()
        {
            // Only the two minimum values come from the dialog; both maximums are set to
            // double.MaxValue.
            Result = new ThresholdValueLimits(_minErr, _minWarn, double.MaxValue, double.MaxValue);
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
