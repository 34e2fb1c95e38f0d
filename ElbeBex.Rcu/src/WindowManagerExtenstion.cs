/*
 * Lets callers edit an RttLimits value in a modal dialog. ShowEditLimitDialog builds the dialog,
 * shows it through the window manager resolved from IoC, and returns the new limits only when the
 * dialog closes with true; otherwise it returns null. The dialog checks Min, Avg and Max against
 * each other with range validators and builds a fresh RttLimits on Ok.
 */
using Caliburn.Micro;
using ElbeBex.Core.Common;
using ElbeBex.View;

namespace ElbeBex.Rcu
{
    public static class WindowManagerExtention
    {
        public static RttLimits ShowEditLimitDialog(this IWindowManager src, string caption, string message, RttLimits initValue)
        {
            // The window manager used here comes from IoC, not from src.
            var wm = IoC.Get<IWindowManager>();
            var dlg = new LimitEditorDialogViewModel(initValue)
            {
                DisplayName = caption,
                Message = message
            };

#pragma warning disable 4014
            var result = wm.ShowDialog(dlg);
#pragma warning restore 4014

            // Cancel, or any close result other than true, yields null, so callers must treat null
            // as "no change".
            return result == true ? dlg.Result : null;
        }
    }

    public class LimitEditorDialogViewModel : SceenWithValidation
    {
        private readonly RttLimits _limits;

        private double _avg;
        private double _min;
        private double _max;
        private string _message;
        private double _absoluteMin;
        private double _absoluteMax;

        /// <summary>
        /// limits must not be null, because its fields are read directly.
        /// </summary>
        public LimitEditorDialogViewModel(RttLimits limits)
        {
            _limits = limits;
            _absoluteMin = double.MinValue;
            _absoluteMax = double.MaxValue;

            Min = limits.Min;
            Max = limits.Max;
            Avg = limits.Avg;

            // Each bound uses the other fields' current values. Max is checked from Avg up to
            // _absoluteMax, Min from _absoluteMin up to Avg, and Avg between Min and Max. With Min
            // 1, Avg 5 and Max 10, typing a Max of 4 fails because it falls below Avg.
            Validate(() => Max, Validators.Range(() => Avg, () => _absoluteMax));
            Validate(() => Min, Validators.Range(() => _absoluteMin, () => Avg));
            Validate(() => Avg, Validators.Range(() => Min, () => Max));

            // Result starts as the original object and is replaced only by Ok.
            Result = _limits;
        }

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

        public RttLimits Result { get; private set; }

        public double Max
        {
            get { return _max; }
            set
            {
                if (value.Equals(_max)) return;
                _max = value;
                NotifyOfPropertyChange(() => Max);
            }
        }

        public double Min
        {
            get { return _min; }
            set
            {
                if (value.Equals(_min)) return;
                _min = value;
                NotifyOfPropertyChange(() => Min);
            }
        }

        public double Avg
        {
            get { return _avg; }
            set
            {
                if (value.Equals(_avg)) return;
                _avg = value;
                NotifyOfPropertyChange(() => Avg);
            }
        }

        public void Ok()
        {
            // Arguments go in min, avg, max order. A new object is created, so the limits passed
            // to the constructor are not modified.
            Result = new RttLimits(_min, _avg, _max);
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
