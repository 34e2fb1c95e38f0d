/*
 * Provides a grid cell that shows a live average with its minimum and maximum, and also holds
 * configured min/avg/max limits, a warning percent and a control flag. Runtime samples reach
 * Update(Sample<TRtt>), which sets the live values and appends each reading, or NaN on error, to a
 * locked history of up to 100 points. Configuration samples reach Update(Sample<TCfg>), which sets
 * the limits. Limits change in two ways. AutoConfig samples readings for a set time and derives
 * limits from their average. Edit opens a dialog seeded with a snapshot of the history. Both
 * commit through InternalCommitChanges and reapply the returned config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using NLog;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// One history point: a reading and the time it was recorded, with NaN standing for a missing
    /// reading.
    /// </summary>
    public struct MeasureModel
    {
        public MeasureModel(DateTime dateTime, double value) : this()
        {
            DateTime = dateTime;
            Value = value;
        }

        public DateTime DateTime { get; private set; }

        public double Value { get; private set; }
    }

    public abstract class LimitGridCell<TRtt, TCfg> : ExtendedGridCell<TRtt, TCfg>
    {
        protected abstract void LogEditError(Exception exception);

        protected abstract void LogEditSuccess(Change<double?> minChange, Change<double?> maxChange, Change<double?> avgChange,
            Change<double> warnChange, Change<bool> controlChange);

        /// <summary>
        /// Returns false when the sample yields no usable values; Update then treats it like an
        /// error sample.
        /// </summary>
        protected abstract bool InternalSelectRtt(TRtt data, out double min, out double max, out double avg);

        /// <summary>
        /// The out parameters come in the order max, min, avg, unlike the other methods.
        /// </summary>
        protected abstract void InternalSelectCfg(TCfg data, out double max, out double min, out double avg, out double warn, out bool control);

        protected abstract Task<TCfg> InternalCommitChanges(double? min, double? max, double? avg, int warn, bool control);

        protected abstract Task<double> InternalManualGetRttValue();

        private const int HistoryLimit = 100;
        private readonly Deque<MeasureModel> _valuesHistory;
        /// <summary>
        /// Guards the history, which Update writes to while EditAsync takes a snapshot of it on
        /// another thread.
        /// </summary>
        private readonly ReaderWriterLockSlim _historyLock;

        /// <summary>
        /// WarnPercent starts at 0.75 until a config sample replaces it.
        /// </summary>
        protected LimitGridCell()
        {
            _valuesHistory = new Deque<MeasureModel>(HistoryLimit);
            _historyLock = new ReaderWriterLockSlim();

            _warnPercent = 0.75;

            var now = DateTime.Now;
            // Fills the history with 100 NaN points, one second apart and ending one second before
            // now. The dialog therefore always gets a full time range, even before any readings
            // arrive.
            Enumerable.Range(0, HistoryLimit)
                .Select((i, _) => new MeasureModel(now - TimeSpan.FromSeconds(HistoryLimit - i), Double.NaN))
                .ForEach(_valuesHistory.PushForce);
        }

        private void AddPoint(double value)
        {
            _historyLock.EnterWriteLock();
            // PushForce is used instead of a plain push so that new points can go into the
            // fixed-capacity deque.
            _valuesHistory.PushForce(new MeasureModel(DateTime.Now, value));
            _historyLock.ExitWriteLock();
        }

        /// <summary>
        /// An error sample and a failed selection are handled the same way: the live values become
        /// null and a NaN gap is recorded. Only a successful selection adds the average to the
        /// history.
        /// </summary>
        public override void Update(Sample<TRtt> data)
        {
            if (data.IsError)
            {
                Value = null;
                ValueMin = null;
                ValueMax = null;
                AddPoint(Double.NaN);
                return;
            }

            double min, max, avg;

            if (InternalSelectRtt(data.Value, out min, out max, out avg))
            {
                Value = avg;
                AddPoint(avg);
                ValueMin = min;
                ValueMax = max;
            }
            else
            {
                Value = null;
                ValueMin = null;
                ValueMax = null;
                AddPoint(Double.NaN);
            }
        }

        /// <summary>
        /// Returns false if cancelled during sampling, if no reading succeeded, or if the commit
        /// failed. Nothing is committed in any of these cases.
        /// </summary>
        public async Task<bool> AutoConfig(AutoConfigParams processParams, CancellationToken cancel)
        {
            // The old values are captured first so the log can show before and after.
            var oldMax = Max;
            var oldmin = Min;
            var oldAvg = Avg;
            var oldWarn = WarnPercent;
            var oldControl = IsControlEnabled;
            var values = new List<double>();
            var stopTime = DateTime.Now.Add(processParams.AccumulateTime);
            // The do-while loop makes at least one read attempt even when AccumulateTime is zero.
            // A failed read is dropped and sampling continues until the stop time.
            do
            {
                try
                {
                    // Cancellation is checked only before each read, so a read already in progress
                    // is allowed to finish first.
                    if (cancel.IsCancellationRequested)
                    {
                        return false;
                    }
                    values.Add(await InternalManualGetRttValue());
                }
                catch (Exception)
                {
                }
            } while (DateTime.Now < stopTime);

            if (values.Count == 0)
            {
                return false;
            }

            // Example with RoundingDecimals 1: readings averaging 10.04 give avg 10.0. With
            // DeltaMin -0.5 and DeltaMax 0.7, Math.Abs makes both offsets positive, so min is 9.5
            // and max is 10.7.
            var avg = Math.Round(values.Average(), processParams.RoundingDecimals, MidpointRounding.AwayFromZero);
            var min = Math.Round(avg - Math.Abs(processParams.DeltaMin), processParams.RoundingDecimals, MidpointRounding.AwayFromZero);
            var max = Math.Round(avg + Math.Abs(processParams.DeltaMax), processParams.RoundingDecimals, MidpointRounding.AwayFromZero);
            var warn = Math.Abs(processParams.WarnPercent);
            var control = processParams.Controled;

            try
            {
                var cfg = await InternalCommitChanges(min, max, avg, warn, control);
                // Reapplies the config returned by the commit, so the cell shows what was stored
                // and not only what was requested.
                Update(new Sample<TCfg>(cfg));

                LogEditSuccess(new Change<double?>(oldmin, min), new Change<double?>(oldMax, max), new Change<double?>(oldAvg, avg),
                    new Change<double>(oldWarn, warn), new Change<bool>(oldControl, control));
            }
            catch (Exception exception)
            {
                LogEditError(exception);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs EditAsync on a long-running task and returns at once, without waiting for the
        /// dialog.
        /// </summary>
        public void Edit()
        {
            Task.Factory.StartNew(EditAsync, TaskCreationOptions.LongRunning);
        }

        public async void EditAsync()
        {
            var oldMax = Max;
            var oldmin = Min;
            var oldAvg = Avg;
            var oldWarn = WarnPercent;
            var oldControl = IsControlEnabled;

            MeasureModel[] statistic;
            // Copies the history under the read lock, so the dialog works on a fixed array while
            // Update keeps adding points.
            _historyLock.EnterReadLock();
            statistic = _valuesHistory.ToArray();
            _historyLock.ExitReadLock();

            var viewModel = new LimitEditorViewModel(InternalManualGetRttValue, statistic)
            {
                DisplayName = DisplayName,
                Min = Min,
                Avg = Avg,
                Max = Max,
                FormatString = FormatString,
                IsControled = IsControlEnabled,
                WarnPercent = (int) WarnPercent,
            };

            bool? result = false;

            // The dialog must be shown on the UI thread. The result is nullable, and only an
            // explicit true commits; false or null leaves everything unchanged.
            await Execute.OnUIThreadAsync(() => result = IoC.Get<IWindowManager>().ShowDialog(viewModel));

            if (result == true)
            {
                try
                {
                    var cfg = await InternalCommitChanges(viewModel.Min, viewModel.Max, viewModel.Avg, viewModel.WarnPercent,
                        viewModel.IsControled);
                    Update(new Sample<TCfg>(cfg));

                    LogEditSuccess(new Change<double?>(oldmin, viewModel.Min), new Change<double?>(oldMax, viewModel.Max),
                        new Change<double?>(oldAvg, viewModel.Avg), new Change<double>(oldWarn, viewModel.WarnPercent),
                        new Change<bool>(oldControl, viewModel.IsControled));
                }
                catch (Exception exception)
                {
                    // A failed commit is both shown to the user and logged. The cell's limits are
                    // not changed in that case.
                    IoC.Get<IWindowManager>().ShowError(RS.LimitGridCell_Edit_Caption, 
                        String.Format(RS.LimitGridCell_Edit_Message, DisplayName),
                        exception);
                    LogEditError(exception);
                }
            }
        }

        public string FormatString
        {
            get { return _formatString; }
            set
            {
                if (value == _formatString)
                {
                    return;
                }

                _formatString = value;
                NotifyOfPropertyChange(() => FormatString);
            }
        }

        /// <summary>
        /// An error sample clears the limits and disables control but keeps the last WarnPercent.
        /// </summary>
        public override void Update(Sample<TCfg> data)
        {
            if (data.IsError)
            {
                Max = null;
                Min = null;
                Avg = null;
                IsControlEnabled = false;
                return;
            }

            double max, min, avg, warnPercent;
            bool control;
            InternalSelectCfg(data.Value, out max, out min, out avg, out warnPercent, out control);

            Max = max;
            Min = min;
            Avg = avg;
            WarnPercent = warnPercent;
            IsControlEnabled = control;
        }

        private double _warnPercent;

        /// <summary>
        /// This and the properties below raise a change notification only when the new value
        /// differs from the stored one.
        /// </summary>
        public bool IsControlEnabled
        {
            get { return _isControlEnabled; }
            set
            {
                if (value == _isControlEnabled)
                {
                    return;
                }
                _isControlEnabled = value;
                NotifyOfPropertyChange(() => IsControlEnabled);
            }
        }

        public double? ValueMin
        {
            get { return _valueMin; }
            set
            {
                if (value.Equals(_valueMin))
                {
                    return;
                }

                _valueMin = value;
                NotifyOfPropertyChange(() => ValueMin);
            }
        }

        public double? Value
        {
            get { return _value; }
            set
            {
                if (value.Equals(_value))
                {
                    return;
                }

                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public double? ValueMax
        {
            get { return _valueMax; }
            set
            {
                if (value.Equals(_valueMax))
                {
                    return;
                }

                _valueMax = value;
                NotifyOfPropertyChange(() => ValueMax);
            }
        }

        public double? Max
        {
            get { return _max; }
            set
            {
                if (value.Equals(_max))
                {
                    return;
                }

                _max = value;
                NotifyOfPropertyChange(() => Max);
            }
        }

        public double? Avg
        {
            get { return _avg; }
            set
            {
                if (value.Equals(_avg))
                {
                    return;
                }

                _avg = value;
                NotifyOfPropertyChange(() => Avg);
            }
        }

        public double? Min
        {
            get { return _min; }
            set
            {
                if (value.Equals(_min))
                {
                    return;
                }

                _min = value;
                NotifyOfPropertyChange(() => Min);
            }
        }

        public double WarnPercent
        {
            get { return _warnPercent; }
            set
            {
                if (value.Equals(_warnPercent))
                {
                    return;
                }

                _warnPercent = value;
                NotifyOfPropertyChange(() => WarnPercent);
            }
        }

        private double? _value;
        private double? _max;
        private double? _avg;
        private double? _min;
        private bool _isControlEnabled;
        private double? _valueMin;
        private double? _valueMax;
        private string _formatString;
    }
}
