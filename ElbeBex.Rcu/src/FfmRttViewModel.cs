/*
 * Shows live FFM telemetry against alarm thresholds as five rows in one group: four threshold rows
 * (power, rgm, sgm, frequency delta) and one text row for actual frequency. UpdateConfig reads
 * four driver config blocks, stores each block's raw bounds in its row's Tag and pushes display
 * limits. A timer polls channel telemetry through UpdateRtt every three seconds into the same
 * rows. Each Edit handler opens a limit dialog seeded from its row's Tag, writes the new bounds
 * back to the matching config block and then rereads all thresholds. Dispose must be called to
 * stop the polling timer.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using ElbeBex.Core.Common;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Rcu
{
    public class FfmRttViewModel : Conductor<GroupViewModel>.Collection.AllActive, IDisposable
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IFFM2Driver _ffm;
        private readonly IDisposable _rttTimer;
        /// <summary>
        /// Set while a telemetry read is in flight; the timer filter drops ticks while it is true,
        /// so a slow read is not overlapped by the next tick.
        /// </summary>
        private bool _powerRttActive;
        private readonly ThresholdMinMaxViewModel _power;
        private readonly ThresholdMinMaxViewModel _rgm;
        private readonly ThresholdMinMaxViewModel _sgm;
        private readonly ThresholdMinMaxViewModel _deltaFreq;
        private readonly StringStateViewModel _realFreq;

        public FfmRttViewModel(IFFM2Driver ffm)
        {
            if (ffm == null) throw new ArgumentNullException("ffm");
            _ffm = ffm;
            // All rows below are added to this single group, which is why they go through
            // Items[0].
            Items.Add(new GroupViewModel(RS.FfmRttViewModel_FfmRttViewModel_Common));

            // Each threshold row is paired with the Edit handler for its own config block: power
            // with MAG, rgm with DDM, sgm with SDM, frequency delta with the frequency config.
            _power = Items[0].AddThresholdMinMax(RS.FfmRttViewModel_FfmRttViewModel_Power, "", EditPower, RS.FfmRttViewModel_FfmRttViewModel_PowerUnits, "{0:N2}");
            _rgm = Items[0].AddThresholdMinMax(RS.FfmRttViewModel_FfmRttViewModel_rgm, "", EditRgm, "{0:N2} %", "{0:N2}");
            _sgm = Items[0].AddThresholdMinMax(RS.FfmRttViewModel_FfmRttViewModel_sgm, "", EditSgm, "{0:N2} %", "{0:N2}");
            _deltaFreq = Items[0].AddThresholdMinMax(RS.FfmRttViewModel_FfmRttViewModel_deltaFreq, "", EditDelay, RS.FfmRttViewModel_FfmRttViewModel_DeltaFreqUnits, "{0:N2}");
            _realFreq = Items[0].AddStringState(RS.FfmRttViewModel_FfmRttViewModel_realFreq, "");

            // The first threshold read runs in the background and is not awaited; read failures
            // are caught inside UpdateConfig.
            Task.Factory.StartNew(() => UpdateConfig(),TaskCreationOptions.LongRunning);
            // The first tick fires after 1 ms, then every 3 s; ticks that arrive while the
            // previous UpdateRtt is still running are dropped rather than queued.
            _rttTimer = Observable
                .Timer(TimeSpan.FromMilliseconds(1), TimeSpan.FromSeconds(3))
                .Where(_ => !_powerRttActive)
                .Subscribe(_ => UpdateRtt());



        }

        /// <summary>
        /// Edits the frequency-delta thresholds. The dialog is seeded from the RttLimits that
        /// UpdateConfig stored in the row's Tag, so the current bounds come from the last
        /// successful read; a null result means nothing is written.
        /// </summary>
        private async void EditDelay(ThresholdMinMaxViewModel obj)
        {
            var result = IoC.Get<IWindowManager>().ShowEditLimitDialog(RS.FfmRttViewModel_EditDelay_Threshold, RS.FfmRttViewModel_EditDelay_Threshold, (RttLimits) obj.Tag);
            if (result == null) return;
            try
            {
                // Read-modify-write: the whole frequency config is read so that only the three
                // carrier bounds change when it is written back.
                var x = await _ffm.ReadFerqConfig();

                // Dialog Max, Avg and Min map to Up, Mid and Dowm.
                x.CurrFreq.CarrCfg.Up = result.Max;
                x.CurrFreq.CarrCfg.Mid = result.Avg;
                x.CurrFreq.CarrCfg.Dowm = result.Min;

                await _ffm.WriteFreqConfig(x);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, RS.FfmRttViewModel_EditSgm_Message);
                IoC.Get<IWindowManager>().ShowError(RS.FfmRttViewModel_EditSgm_Caption, RS.FfmRttViewModel_EditSgm_Message, ex);
            }
            // Runs whether or not the write succeeded, so the row shows the limits the device
            // reports after the attempt.
            await UpdateConfig();
        }


        /// <summary>
        /// Same flow as EditDelay, applied to the SDM config bounds behind the sgm row.
        /// </summary>
        private async void EditSgm(ThresholdMinMaxViewModel obj)
        {
            var result = IoC.Get<IWindowManager>().ShowEditLimitDialog(RS.FfmRttViewModel_EditDelay_Threshold, RS.FfmRttViewModel_EditDelay_Threshold, (RttLimits)obj.Tag);
            if (result == null) return;
            try
            {
                var x = await _ffm.ReadSDMConfig();

                x.Bounds.Up = result.Max;
                x.Bounds.Mid = result.Avg;
                x.Bounds.Dowm = result.Min;

                await _ffm.WriteSDMConfig(x);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, RS.FfmRttViewModel_EditSgm_Message);
                IoC.Get<IWindowManager>().ShowError(RS.FfmRttViewModel_EditSgm_Caption, RS.FfmRttViewModel_EditSgm_Message, ex);
            }
            await UpdateConfig();
        }


        /// <summary>
        /// Same flow as EditDelay, applied to the DDM config bounds behind the rgm row.
        /// </summary>
        private async void EditRgm(ThresholdMinMaxViewModel obj)
        {
            var result = IoC.Get<IWindowManager>().ShowEditLimitDialog(RS.FfmRttViewModel_EditDelay_Threshold, RS.FfmRttViewModel_EditDelay_Threshold, (RttLimits)obj.Tag);
            if (result == null) return;
            try
            {
                var x = await _ffm.ReadDDMConfig();

                x.Bounds.Up = result.Max;
                x.Bounds.Mid = result.Avg;
                x.Bounds.Dowm = result.Min;

                await _ffm.WriteDDMConfig(x);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, RS.FfmRttViewModel_EditSgm_Message);
                IoC.Get<IWindowManager>().ShowError(RS.FfmRttViewModel_EditSgm_Caption, RS.FfmRttViewModel_EditSgm_Message, ex);
            }
            await UpdateConfig();
        }

        /// <summary>
        /// Same flow as EditDelay, applied to the MAG config bounds behind the power row.
        /// </summary>
        private async void EditPower(ThresholdMinMaxViewModel obj)
        {
            var result = IoC.Get<IWindowManager>().ShowEditLimitDialog(RS.FfmRttViewModel_EditDelay_Threshold, RS.FfmRttViewModel_EditDelay_Threshold, (RttLimits)obj.Tag);
            if (result == null) return;
            try
            {
                var x = await _ffm.ReadMAGConfig();

                x.Bounds.Up = result.Max;
                x.Bounds.Mid = result.Avg;
                x.Bounds.Dowm = result.Min;

                await _ffm.WriteMAGConfig(x);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, RS.FfmRttViewModel_EditSgm_Message);
                IoC.Get<IWindowManager>().ShowError(RS.FfmRttViewModel_EditSgm_Caption, RS.FfmRttViewModel_EditSgm_Message, ex);
            }
            await UpdateConfig();
        }
        /// <summary>
        /// Reads the DDM, SDM, MAG and frequency configs in that order. For each one it stores the
        /// raw bounds in the row's Tag for the Edit dialogs and pushes four display limits. The
        /// inner pair sits 30% of the way from each outer bound toward Mid.
        /// </summary>
        public async Task UpdateConfig()
        {
            while (true)
            {
                    // A call made while another read is in progress returns at once; the
                    // constructor, OnActivate and every Edit handler can each start one.
                    if (_configUpdating) return;
                    _configUpdating = true;
                    try
            {
                var ddm = await _ffm.ReadDDMConfig();
                _rgm.Tag = new RttLimits(ddm.Bounds.Dowm, ddm.Bounds.Mid, ddm.Bounds.Up);
                // Example: Dowm 0, Mid 10, Up 20 gives limits 0, 3, 17 and 20.
                _rgm.OnNext(new ThresholdValueLimits(
                    ddm.Bounds.Dowm,
                    ddm.Bounds.Dowm + (ddm.Bounds.Mid - ddm.Bounds.Dowm) * 0.3,
                    ddm.Bounds.Up - (ddm.Bounds.Up - ddm.Bounds.Mid) * 0.3,
                    ddm.Bounds.Up));

                var sdm = await _ffm.ReadSDMConfig();
                _sgm.Tag = new RttLimits(sdm.Bounds.Dowm, sdm.Bounds.Mid, sdm.Bounds.Up);
                _sgm.OnNext(new ThresholdValueLimits(
                    sdm.Bounds.Dowm,
                    sdm.Bounds.Dowm + (sdm.Bounds.Mid - sdm.Bounds.Dowm) * 0.3,
                    sdm.Bounds.Up - (sdm.Bounds.Up - sdm.Bounds.Mid) * 0.3,
                    sdm.Bounds.Up));

                var mAG = await _ffm.ReadMAGConfig();
                _power.Tag = new RttLimits(mAG.Bounds.Dowm, mAG.Bounds.Mid, mAG.Bounds.Up);
                _power.OnNext(new ThresholdValueLimits(
                    mAG.Bounds.Dowm,
                    mAG.Bounds.Dowm + (mAG.Bounds.Mid - mAG.Bounds.Dowm) * 0.3,
                    mAG.Bounds.Up - (mAG.Bounds.Up - mAG.Bounds.Mid) * 0.3,
                    mAG.Bounds.Up));

                var fq = await _ffm.ReadFerqConfig();
                _deltaFreq.Tag = new RttLimits(fq.CurrFreq.CarrCfg.Dowm, fq.CurrFreq.CarrCfg.Mid, fq.CurrFreq.CarrCfg.Up);
                _deltaFreq.OnNext(new ThresholdValueLimits(
                    fq.CurrFreq.CarrCfg.Dowm,
                    fq.CurrFreq.CarrCfg.Dowm + (fq.CurrFreq.CarrCfg.Mid - fq.CurrFreq.CarrCfg.Dowm) * 0.3,
                    fq.CurrFreq.CarrCfg.Up - (fq.CurrFreq.CarrCfg.Up - fq.CurrFreq.CarrCfg.Mid) * 0.3,
                    fq.CurrFreq.CarrCfg.Up));
                    // Leaves the loop once all four blocks have been read and pushed.
                    break;
            }
            catch (Exception ex)
            {
                // If any read fails, all four thresholds become unknown, including any already
                // pushed earlier in this pass.
                _logger.Warn(ex, "Не могу прочитать пороги FFM");
                _rgm.SetThresholdUnknown();
                _sgm.SetThresholdUnknown();
                _power.SetThresholdUnknown();
                _deltaFreq.SetThresholdUnknown();
                _maxAttempt++;
                if (_maxAttempt > 3)
                    continue;
                else break;
            }
                    finally
                    {
                        // Clears the guard on every exit path so that a later call can read again.
                        _configUpdating = false;
                        _maxAttempt = 0;
                    }

            }
           
        }

        private bool _configUpdating;
        private int _maxAttempt;
        /// <summary>
        /// base.OnActivate runs only after the threshold read finishes, or after it returns early
        /// because another read is already running.
        /// </summary>
        protected override async void OnActivate()
        {
            await UpdateConfig();
            base.OnActivate();
        }

        /// <summary>
        /// Polls channel telemetry into the same rows as current values, which are shown against
        /// the thresholds set by UpdateConfig.
        /// </summary>
        private async void UpdateRtt()
        {
            // Set before the first await, so the timer filter already sees it on the next tick.
            _powerRttActive = true;
            try
            {
                var ffmChRtt = await _ffm.GetChannelRtt();
                _rgm.OnNext(ffmChRtt.DDM);
                _sgm.OnNext(ffmChRtt.SDM);
                _power.OnNext(ffmChRtt.Channel0Mag);
                _deltaFreq.OnNext(ffmChRtt.DeltaFreq);
                // Actual frequency is shown as a whole number with group separators and a unit
                // suffix.
                _realFreq.OnNext($"{ffmChRtt.RealFreq:N0} Гц");
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Ошибка причтении телеметрии ФФМ");
                // Only values become unknown; thresholds read earlier stay on screen.
                _rgm.SetValueUnknown();
                _sgm.SetValueUnknown();
                _power.SetValueUnknown();
                _deltaFreq.SetValueUnknown();
                _realFreq.SetValueUnknown();
            }
            finally
            {
                // Cleared even on failure; otherwise the timer filter would drop every later tick.
                _powerRttActive = false;
            }
        }

        public void Dispose()
        {
            // Stops the polling timer, which is created only in the constructor and cannot be
            // restarted.
            _rttTimer.Dispose();
        }
    }
}
