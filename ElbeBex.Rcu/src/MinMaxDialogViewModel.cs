/*
 * Dialog for editing the minimum and maximum of a ThresholdValueLimits, starting from its ErrorMin
 * and ErrorMax. Validation keeps Min no greater than Max, with double.MinValue and double.MaxValue
 * as the outer bounds. Ok builds a new limits object from the two values and closes with true;
 * Cancel closes with false and leaves Result as the original object.
 */
using System;
using System.Linq.Expressions;
using ElbeBex.View;

namespace ElbeBex.Rcu
{
    public class MinMaxDialogViewModel : SceenWithValidation
    {
        private readonly ThresholdValueLimits _limits;

        public MinMaxDialogViewModel(ThresholdValueLimits limits)
        {
            _limits = limits;
            _absoluteMin = double.MinValue;
            _absoluteMax = double.MaxValue;
            Min = limits.ErrorMin;
            Max = limits.ErrorMax;

            // The range lambdas read the current values at validation time, so Min 10 with Max 5
            // puts both fields outside their ranges.
            Validate(() => Max, Validators.Range(()=>Min,()=>_absoluteMax));
            Validate(() => Min, Validators.Range(()=>_absoluteMin,()=>Max));

            // Result defaults to the passed object, so closing without Ok yields the unchanged
            // limits.
            Result = _limits;
        }


        private double _min;
        private double _max;
        private string _message;
        private double _absoluteMin;


        public string Message
        {
            get { return _message; }
            set
            {
                if (value == _message) return;
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        public ThresholdValueLimits Result { get; private set; }
        private double _absoluteMax;

        public double Max
        {
            get { return _max;}
            set
            {
                if (value.Equals(_max)) return;
                _max = value;
                NotifyOfPropertyChange(()=>Max);
            }
        }

        public double Min
        {
            get
            {
                return _min;
            }
            set
            {
                if (value.Equals(_min)) return;
                _min = value;
                NotifyOfPropertyChange(()=>Min);
            }
        }

        public void Ok()
        {
            // Only the first and last arguments come from the dialog; the middle two are fixed to
            // double.MinValue and double.MaxValue.
            Result = new ThresholdValueLimits(_min, double.MinValue, double.MaxValue, _max);
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
