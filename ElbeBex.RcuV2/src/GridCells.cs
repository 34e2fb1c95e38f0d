using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// The alarm-control check box of a grid row: checked when every limit of the row raises an
    /// alarm, clear when none does, undetermined otherwise. Its state follows the row's limit
    /// cells; the user's choice is written to the device for all limits of the row at once.
    /// </summary>
    public abstract class CheckBoxGridCell<TRtt, TCfg> : ExtendedGridCell<TRtt, TCfg>
    {
        private bool? _value;
        private bool _isEnabled;
        private bool _isBusy;
        private bool _isEditing;
        private bool _subscribed;
        private Sample<TCfg> _last;

        protected abstract string InternalGetTooltip(Sample<TCfg> data);

        protected abstract Task InternalCommitChanges(bool? value);

        protected abstract void InternalLogErrorCommitChanges(bool? value, Exception exception);

        protected abstract void InternalLogSuccessCommitChanges(bool? value);

        public bool? Value
        {
            get { return _value; }
            set
            {
                if (value == _value) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
                if (IsEditing)
                    CommitChanges(value);
            }
        }

        /// <summary>
        /// Set by the view while the user changes the check box.
        /// </summary>
        public bool IsEditing
        {
            get { return _isEditing; }
            set
            {
                if (value == _isEditing) return;
                _isEditing = value;
                NotifyOfPropertyChange(() => IsEditing);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public override void Update(Sample<TRtt> data)
        {
        }

        public override void Update(Sample<TCfg> data)
        {
            _last = data;
            IsEnabled = !data.IsError;
            Subscribe();
            Recalc();
        }

        private LimitGridCell<TRtt, TCfg>[] Limits()
        {
            var row = Parent as ExtendedGridRow<TRtt, TCfg>;
            return row == null ? new LimitGridCell<TRtt, TCfg>[0] : row.Items.OfType<LimitGridCell<TRtt, TCfg>>().ToArray();
        }

        private void Subscribe()
        {
            if (_subscribed) return;
            var limits = Limits();
            if (limits.Length == 0) return;
            _subscribed = true;
            foreach (var l in limits)
                l.PropertyChanged += LimitChanged;
        }

        private void LimitChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LimitGridCell<TRtt, TCfg>.IsControlEnabled))
                Recalc();
        }

        private void Recalc()
        {
            if (_last == null || IsEditing) return;
            if (_last.IsError)
            {
                _value = null;
            }
            else
            {
                var limits = Limits();
                var on = limits.Count(c => c.IsControlEnabled);
                _value = limits.Length == 0 ? (bool?)null : on == limits.Length ? true : on == 0 ? (bool?)false : null;
            }
            NotifyOfPropertyChange(() => Value);
            ToolTip = InternalGetTooltip(_last);
        }

        private async void CommitChanges(bool? value)
        {
            IsBusy = true;
            try
            {
                await InternalCommitChanges(value);
                InternalLogSuccessCommitChanges(value);
            }
            catch (Exception ex)
            {
                InternalLogErrorCommitChanges(value, ex);
            }
            finally
            {
                IsBusy = false;
                IsEditing = false;
            }
        }

        public override void Dispose()
        {
            if (_subscribed)
                foreach (var l in Limits())
                    l.PropertyChanged -= LimitChanged;
            base.Dispose();
        }
    }

    /// <summary>
    /// A number of the configuration the user edits in place: shown from each configuration read,
    /// written (and applied) when the user leaves the box with a new value, then shown as the
    /// device took it.
    /// </summary>
    public abstract class TextBoxGridCell<TRtt, TCfg> : ExtendedGridCell<TRtt, TCfg>
    {
        private decimal? _editedValue;
        private bool _isEditing;
        private bool _isBusy;

        protected abstract decimal? InternalSelectEditedValue(TCfg dataValue);

        protected abstract Task<decimal> InternalWriteAndReadValue(decimal editedValue, bool withApply);

        protected abstract void InternalLogErrorCommitChanges(decimal editedValue, Exception ex);

        protected abstract void InternalLogSuccessCommitChanges(decimal editedValue);

        public decimal? EditedValue
        {
            get { return _editedValue; }
            set
            {
                if (value == _editedValue) return;
                _editedValue = value;
                NotifyOfPropertyChange(() => EditedValue);
                if (IsEditing && value.HasValue)
                    CommitChanges(value.Value);
            }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set
            {
                if (value == _isEditing) return;
                _isEditing = value;
                NotifyOfPropertyChange(() => IsEditing);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public override void Update(Sample<TCfg> data)
        {
            if (IsEditing) return;
            EditedValue = data.IsError ? null : InternalSelectEditedValue(data.Value);
        }

        /// <summary>
        /// Writes the value and applies it; the box then shows the value written.
        /// </summary>
        public async Task<bool> CommitChanges(decimal value)
        {
            IsBusy = true;
            try
            {
                var written = await InternalWriteAndReadValue(value, true);
                InternalLogSuccessCommitChanges(value);
                _editedValue = written;
                NotifyOfPropertyChange(() => EditedValue);
                return true;
            }
            catch (Exception ex)
            {
                InternalLogErrorCommitChanges(value, ex);
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }

    /// <summary>
    /// Progress of an automatic gain calibration.
    /// </summary>
    public class GainAutoConfigProgress
    {
        public double? CurrentGain { get; set; }
        public double? CurrentValue { get; set; }
        public string ProgressMessage { get; set; }
    }

    /// <summary>
    /// A receiver gain: edited as a number, shown with the level it gives, and calibrated
    /// automatically (<see cref="AutoConfig"/>).
    /// </summary>
    public abstract class GainGridCell<TRtt, TCfg> : TextBoxWithTextGridCell<TRtt, TCfg>
    {
        /// <summary>
        /// Cells of one group are calibrated one after another (they share a receiver).
        /// </summary>
        public virtual string AutoConfigGroup => DisplayName;

        /// <summary>
        /// Waits until the device has measured the level again after a gain change; false when it
        /// did not within the time allowed.
        /// </summary>
        protected abstract Task<bool> WaitUntilLevelUpdate(GainConfigParams config, CancellationToken cancelToken);

        /// <summary>
        /// The level now measured, or null when none is.
        /// </summary>
        protected abstract Task<double?> GetViewValue();

        /// <summary>
        /// Searches the gain between Start and Stop by halving until the measured level is within
        /// Target ± TargetTolerance (the level grows with the gain). Returns the gain found, or NaN
        /// when the range is exhausted, the level is not measured or the time is over.
        /// </summary>
        public async Task<double> AutoConfig(GainConfigParams config, CancellationToken cancelToken, Action<GainAutoConfigProgress> progress)
        {
            var deadline = DateTime.Now + config.MaxCalibrationTime;
            double low = config.Start, high = config.Stop;
            double last = double.NaN;
            while (DateTime.Now < deadline)
            {
                if (cancelToken.IsCancellationRequested)
                {
                    progress?.Invoke(new GainAutoConfigProgress { ProgressMessage = RS.GainGridCell_AutoConfig_CanceledByUser });
                    cancelToken.ThrowIfCancellationRequested();
                }
                var gain = Math.Round((low + high) / 2);
                if (gain == last)
                {
                    progress?.Invoke(new GainAutoConfigProgress { ProgressMessage = RS.GainGridCell_AutoConfig_UnableToFindGain });
                    return double.NaN;
                }
                last = gain;
                progress?.Invoke(new GainAutoConfigProgress { CurrentGain = gain, ProgressMessage = RS.GainGridCell_AutoConfig_WaitUntilStatisticUpdates });
                await InternalWriteAndReadValue((decimal)gain, true).ConfigureAwait(false);
                await Task.Delay(config.WaitAfterConfigurationChanged, cancelToken).ConfigureAwait(false);
                if (!await WaitUntilLevelUpdate(config, cancelToken).ConfigureAwait(false))
                {
                    progress?.Invoke(new GainAutoConfigProgress { ProgressMessage = RS.GainGridCell_AutoConfig_ErrorToReadRttValue });
                    return double.NaN;
                }
                var value = await GetViewValue().ConfigureAwait(false);
                progress?.Invoke(new GainAutoConfigProgress { CurrentValue = value, ProgressMessage = RS.GainGridCell_AutoConfig_WaitUntilStatisticUpdates });
                if (value == null)
                {
                    progress?.Invoke(new GainAutoConfigProgress { ProgressMessage = RS.GainGridCell_AutoConfig_ErrorToReadRttValue });
                    return double.NaN;
                }
                if (Math.Abs(value.Value - config.Target) <= config.TargetTolerance)
                {
                    ViewedValue = value;
                    return gain;
                }
                if (value.Value < config.Target) low = gain;
                else high = gain;
            }
            progress?.Invoke(new GainAutoConfigProgress { ProgressMessage = RS.GainGridCell_AutoConfig_MaxAttemptError });
            return double.NaN;
        }
    }
}
