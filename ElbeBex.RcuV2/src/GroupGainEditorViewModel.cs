/*
 * Runs automatic gain configuration over a set of grid cells and shows each cell's progress. The
 * editor wraps each cell in a status view model held as a conductor item. Start moves the run to a
 * background task, which resets statistics once, runs the cells grouped by AutoConfigGroup, calls
 * the apply delegate, and reports success or error through the window manager. Each status item's
 * AutoConfig awaits the cell's own AutoConfig, copies its progress reports into bindable
 * properties, and ticks an elapsed-time string once per second. Cancel signals the token of the
 * current run.
 */
namespace ElbeBex.RcuV2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using ElbeBex.View;

    /// <summary>
    /// State of one cell during a gain run, written by the progress callback and the timer and
    /// raised through NotifyOfPropertyChange so the view can follow it.
    /// </summary>
    public class GainGridCellStatusViewModel<TRtt, TCfg> : Screen
    {
        private readonly GainGridCell<TRtt, TCfg> _cell;

        private string _progressMessage;

        private double? _currentGain;

        private double? _currentValue;

        private AutoConfGainStatus _status;

        private string _spendedTime;

        public GainGridCellStatusViewModel(GainGridCell<TRtt, TCfg> cell)
        {
            this._cell = cell;
            this.DisplayName = cell.DisplayName;
        }

        /// <summary>
        /// Exceptions from the cell's AutoConfig do not leave this method, cancellation included;
        /// they become Status Error with the exception message as ProgressMessage. A finished call
        /// that returns NaN counts as ErrorAfterCalibration, any other gain as Done.
        /// </summary>
        public async Task AutoConfig(GainConfigParams config, CancellationToken cancelToken)
        {
            var started = DateTime.Now;
            // Clears the previous run's time, so a rerun does not show the old value before its
            // first tick.
            this.SpendedTime = null;
            // First tick after one second, then once a second; 75 s elapsed gives "01:15". The
            // format shows only the minutes component, so 1 h 2 min 5 s shows "02:05".
            var updateTimer = Observable.Timer(TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(1000)).Subscribe(_ =>
            {
                this.SpendedTime = (DateTime.Now - started).ToString("mm\\:ss");
            });
            try
            {
                this.Status = AutoConfGainStatus.InProgress;
                var gain = await this._cell.AutoConfig(
                    config, 
                    cancelToken,
                    c =>
                    {
                        this.ProgressMessage = c.ProgressMessage;
                        // Only non-null values overwrite, so the last known gain and value stay
                        // visible when a report carries only a message.
                        if (c.CurrentGain != null)
                        {
                            this.CurrentGain = c.CurrentGain;
                        }
                        if (c.CurrentValue != null)
                        {
                            this.CurrentValue = c.CurrentValue;
                        }
                    });
                this.Status = double.IsNaN(gain) ? AutoConfGainStatus.ErrorAfterCalibration : AutoConfGainStatus.Done;
            }
            catch (Exception error)
            {
                this.ProgressMessage = error.Message;
                this.Status = AutoConfGainStatus.Error;
            }
            finally
            {
                // Runs on every exit path, so the elapsed time stops at its last tick whether the
                // run succeeded, failed or was cancelled.
                updateTimer.Dispose();
            }
        }

        public GainGridCell<TRtt, TCfg> Cell => this._cell;

        public string SpendedTime
        {
            get { return this._spendedTime; }

            set
            {
                if (value == this._spendedTime) { return; }
                this._spendedTime = value;
                this.NotifyOfPropertyChange(() => this.SpendedTime);
            }
        }

        public double? CurrentValue
        {
            get { return this._currentValue; }

            set
            {
                if (value.Equals(this._currentValue)) { return; }
                this._currentValue = value;
                this.NotifyOfPropertyChange(() => this.CurrentValue);
            }
        }

        public double? CurrentGain
        {
            get { return this._currentGain; }

            set
            {
                if (value.Equals(this._currentGain)) { return; }
                this._currentGain = value;
                this.NotifyOfPropertyChange(() => this.CurrentGain);
            }
        }

        public AutoConfGainStatus Status
        {
            get { return this._status; }

            set
            {
                if (value == this._status) { return; }
                this._status = value;
                this.NotifyOfPropertyChange(() => this.Status);
            }
        }

        public string ProgressMessage
        {
            get { return this._progressMessage; }

            set
            {
                if (value == this._progressMessage) { return; }
                this._progressMessage = value;
                this.NotifyOfPropertyChange(() => this.ProgressMessage);
            }
        }
    }

    /// <summary>
    /// All items are active together. Remove closes one item, so it leaves Items and is skipped by
    /// later runs.
    /// </summary>
    public class GroupGainEditorViewModel<TRtt, TCfg> : Conductor<GainGridCellStatusViewModel<TRtt, TCfg>>.Collection.AllActive
    {
        private readonly Func<Task> _resetStatistic;

        private readonly Func<Task> _reset;

        private readonly Func<Task> _apply;

        private CancellationTokenSource _cancel;

        private bool _isInProgress;

        private int _progressCount;

        private string _progressMessage;

        private int _progressIndex;

        /// <summary>
        /// Initial editor values, copied into GainConfigParams when a run starts.
        /// </summary>
        private double _startGain = 300;

        private double _stopGain = 1300;

        private double _target = 8;

        private string _subProgressMessage;

        private GainGridCellStatusViewModel<TRtt, TCfg> _selectedItem;

        /// <summary>
        /// Number of AutoConfigGroup groups started together in one batch.
        /// </summary>
        private int _maxParallelTasks = 8;

        public GroupGainEditorViewModel(
            IEnumerable<GainGridCell<TRtt, TCfg>> cells,
            Func<Task> resetStatistic,
            Func<Task> reset, 
            Func<Task> apply)
        {
            this._resetStatistic = resetStatistic;
            this._reset = reset;
            this._apply = apply;
            this.DisplayName = RS.GroupGainEditorViewModel_GroupGainEditorViewModel_DisplayName;
            // One status item per cell, created once here.
            this.Items.AddRange(cells.Select(c => new GainGridCellStatusViewModel<TRtt, TCfg>(c)));
        }

        public void Remove(GainGridCellStatusViewModel<TRtt, TCfg> item)
        {
            this.DeactivateItem(item, close: true);
        }

        public void Start()
        {
            // Returns at once; the run goes on in the background and reports its end through
            // IsInProgress and a message box.
            Task.Factory.StartNew(this.InternalStart, TaskCreationOptions.LongRunning);
        }

        public void Cancel()
        {
            // Does nothing before the first run.
            this._cancel?.Cancel();
        }

        public void Close()
        {
            this.TryClose(true);
        }

        public int MaxParallelTasks
        {
            get { return this._maxParallelTasks; }

            set
            {
                if (value == this._maxParallelTasks) { return; }
                this._maxParallelTasks = value;
                this.NotifyOfPropertyChange(() => this.MaxParallelTasks);
            }
        }

        private async void InternalStart()
        {
            // Captured here, so editing the gain fields during a run does not change that run.
            var config = new GainConfigParams
            {
                Start = this.StartGain,
                Stop = this.StopGain,
                Target = this.Target
            };

            // A previous run still in progress is cancelled before its source is replaced.
            this._cancel?.Cancel();
            this._cancel = new CancellationTokenSource();
            var token = this._cancel.Token;
            this.IsInProgress = true;

            // A failed statistics reset is shown to the user but does not stop the run.
            await this.ResetStatisticOnce();

            // Cells sharing an AutoConfigGroup run one after another, and the groups run in
            // batches of MaxParallelTasks. For example, 20 groups with 8 parallel tasks give
            // batches of 8, 8 and 4. Each batch waits for its slowest group. MaxParallelTasks must
            // be positive, because zero throws DivideByZeroException when the query is enumerated.
            // MaxParallelTasks is read lazily, so a change during the run affects later batches.
            // The token belongs to this run only.
            foreach (var tasks in this.Items
                .GroupBy(c => c.Cell.AutoConfigGroup)
                .Select(
                    (v, i) =>
                    new
                    {
                        group = i / this.MaxParallelTasks,
                        task = new Func<Task>(() => this.RunOneByOne(v, config, token))
                    })
                .GroupBy(c => c.group))
            {
                // Each group's task is created only here, when its delegate is invoked, so no
                // group starts before its batch.
                await Task.WhenAll(tasks.Select(c => c.task()).ToArray());
            }
            // Cell failures are caught inside each status item, so apply is reached even after
            // cancellation or failed cells.
            try
            {
                await this._apply();
            }
            catch (Exception error)
            {
                // Cleared before the dialog is shown, so the view leaves its busy state while the
                // error is displayed.
                this.IsInProgress = false;
                IoC.Get<IWindowManager>().ShowError(this.DisplayName, error.Message, error);
                return;
            }
            this.IsInProgress = false;
            IoC.Get<IWindowManager>().ShowInfo(
                RS.GroupGainEditorViewModel_InternalStart_SuccessCaption,
                RS.GroupGainEditorViewModel_InternalStart_SuccessMessage);
        }

        /// <summary>
        /// The parameter holds the cells of one AutoConfigGroup. Each cell is awaited before the
        /// next starts, so cells of one group never run together. A failed or cancelled cell does
        /// not stop the rest; each following cell still starts and gets the same token.
        /// </summary>
        private async Task RunOneByOne(
            IGrouping<string, GainGridCellStatusViewModel<TRtt, TCfg>> groups,
            GainConfigParams config,
            CancellationToken cancel)
        {
            foreach (var group in groups)
            {
                await group.AutoConfig(config, cancel);
            }
        }

        /// <summary>
        /// Catches any error from the statistics reset and shows it, so the caller always
        /// continues.
        /// </summary>
        private async Task ResetStatisticOnce()
        {
            try
            {
                await this._resetStatistic();
            }
            catch (Exception error)
            {
                IoC.Get<IWindowManager>().ShowError(RS.GroupGainEditorViewModel_ResetStatisticOnce_ResetStatError, error.Message, error);
            }
        }

        /// <summary>
        /// Only stored and raised for the view; the run does not read it.
        /// </summary>
        public GainGridCellStatusViewModel<TRtt, TCfg> SelectedItem
        {
            get { return this._selectedItem; }

            set
            {
                if (Equals(value, this._selectedItem)) { return; }
                this._selectedItem = value;
                this.NotifyOfPropertyChange(() => this.SelectedItem);
            }
        }

        public double StartGain
        {
            get { return this._startGain; }

            set
            {
                if (value.Equals(this._startGain)) { return; }
                this._startGain = value;
                this.NotifyOfPropertyChange(() => this.StartGain);
            }
        }

        public double StopGain
        {
            get { return this._stopGain; }

            set
            {
                if (value.Equals(this._stopGain)) { return; }
                this._stopGain = value;
                this.NotifyOfPropertyChange(() => this.StopGain);
            }
        }

        public double Target
        {
            get { return this._target; }

            set
            {
                if (value.Equals(this._target)) { return; }
                this._target = value;
                this.NotifyOfPropertyChange(() => this.Target);
            }
        }

        public int ProgressIndex
        {
            get { return this._progressIndex; }

            set
            {
                if (value == this._progressIndex) { return; }
                this._progressIndex = value;
                this.NotifyOfPropertyChange(() => this.ProgressIndex);
            }
        }

        public string ProgressMessage
        {
            get { return this._progressMessage; }

            set
            {
                if (value == this._progressMessage) { return; }
                this._progressMessage = value;
                this.NotifyOfPropertyChange(() => this.ProgressMessage);
            }
        }

        public string SubProgressMessage
        {
            get { return this._subProgressMessage; }

            set
            {
                if (value == this._subProgressMessage) { return; }
                this._subProgressMessage = value;
                this.NotifyOfPropertyChange(() => this.SubProgressMessage);
            }
        }

        public int ProgressCount
        {
            get { return this._progressCount; }

            set
            {
                if (value == this._progressCount) { return; }
                this._progressCount = value;
                this.NotifyOfPropertyChange(() => this.ProgressCount);
            }
        }

        public bool IsInProgress
        {
            get { return this._isInProgress; }

            set
            {
                if (value == this._isInProgress) { return; }
                this._isInProgress = value;
                this.NotifyOfPropertyChange(() => this.IsInProgress);
            }
        }
    }
    
    /// <summary>
    /// Settings passed to each cell's AutoConfig. The editor sets only Start, Stop and Target; the
    /// others keep these defaults: tolerance 0.1, 60 s, 3600 s, control tolerance 1, and a 1 s
    /// wait.
    /// </summary>
    public class GainConfigParams
    {
        public double Stop { get; set; }

        public double Start { get; set; }

        public double Target { get; set; }

        public double TargetTolerance { get; set; } = 0.1;

        public TimeSpan MaxDelayAfterUdpate { get; set; } = TimeSpan.FromSeconds(60);

        public TimeSpan MaxCalibrationTime { get; set; } = TimeSpan.FromSeconds(3600);

        public double ContolTolerance { get; set; } = 1;

        public TimeSpan WaitAfterConfigurationChanged { get; set; } = TimeSpan.FromSeconds(1);
    }
}
