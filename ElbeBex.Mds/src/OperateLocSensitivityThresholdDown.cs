/*
 * Runs a localizer receiver sensitivity test: for each selected ILS grid frequency, the
 * generator's localizer power is lowered step by step, and three thresholds are recorded from the
 * receiver's word 173. These are the level where the measured DDM leaves ±0.77 of 35, the level
 * where the SSM stops staying Triggered for 5 s, and the level where it is no longer Triggered.
 * The configuration widget picks the full grid or a from/to sub-range, saves the choice in user
 * settings, and keeps the range keys and EstimatedTime current. MakeDefautlScriptResult must fill
 * the per-frequency result arrays before ScriptBody reads them. ScriptBody writes into those
 * arrays by each frequency's position in the full grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using NLog;
using ElbeBex.Core;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;
using ElbeBex.UrbNet;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using Net.Services.ASCD;

namespace ElbeBex.Mds
{
    // ReSharper disable once InconsistentNaming
    public class OperateLocSensitivityThresholdDown : ScriptBase
    {
        /// <summary>
        /// Per-frequency result; each threshold holds -1 until its descent loop finds it, and that
        /// -1 is later tested to mark a threshold as not reached.
        /// </summary>
        private class SensData
        {
            public double Freq;
            public double FirstDetect = -1;
            public double StableDetect = -1;
            public double AccurateDetect = -1;
            public ScriptResult Result;
        }

        /// <summary>
        /// One reading of the word 173 min/max statistics, scaled to percent and taken relative to
        /// the Ddm constant.
        /// </summary>
        private class Stats
        {
            public double Ddm;
            public double Min;
            public double Max;
            public double MinRel;
            public double MaxRel;
            public double Diff;
            public ScriptResult Result;
            /// <summary>
            /// Starts at 1, above the 0.77 tolerance, so a Stats never filled from statistics
            /// counts as out of range.
            /// </summary>
            public double MaxErr = 1;
        }

        private readonly IScreen _confWidget;
        /// <summary>
        /// Bisection in FindStartLevel stops once the remaining half-interval is no wider than
        /// this.
        /// </summary>
        private const double MinDiffLvl = 1d;
        private double _freqFrom = 108.1;
        private double _freqTo = 111.95;
        /// <summary>
        /// Descent runs from LevelStart down to LevelStop. The progress text reports these levels
        /// in microvolts.
        /// </summary>
        private const double LevelStart = 1000d;
        /// <summary>
        /// Subtracted from the first failing level when a threshold is recorded; the descent step
        /// itself is the division in DecrenentLevel.
        /// </summary>
        private const double LevelStep = 0.1;
        private const double LevelStop = 0.5;
        private const double Ddm = 35d; //35 процентов ддм
        private const string ResultKey = "LocSensDn_r";

        /// <summary>
        /// Keys of the per-frequency string arrays (first, stable and accurate detection levels and
        /// pass/fail), one slot per grid frequency.
        /// </summary>
        private const string FDURes = "fDL";
        private const string SDURes = "sDL";
        private const string ADURes = "aDL";
        private const string DURes = "DL_r";

        /// <summary>
        /// Keys of the displayed range ends, in MHz.
        /// </summary>
        private const string FreqFromKey = "LfrStartDn";
        private const string FreqToKey = "LfrStopDn";

        /// <summary>
        /// Set while one combo box's handler rebuilds the other list, so that list's OnSelected
        /// handler returns early instead of re-running its logic.
        /// </summary>
        private bool _isInternalChange = false;
        /// <summary>
        /// Saved grid choice, loaded from user settings and written back on every change.
        /// </summary>
        private LocSensitivityThresholdDownFreqGrid _freqPrm;

        /// <summary>
        /// Subscriptions to the widget events, disposed together in Dispose.
        /// </summary>
        private readonly Stack<IDisposable> _subscription = new Stack<IDisposable>();
        private bool _isFullRangeFreq = true;

        public OperateLocSensitivityThresholdDown(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber,
            IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, true, false)
        {
            Name = "Режим 'Работа'. Loc. Чувствительность приемника. Понижение уровня";
            Description =
                "Определение границ 'схватывания', устойчивого детектирования и начала измерения РГМ с заданной точностью в рабочей сетке частот";

            IsNeedConfiguration = true;

            // Builds the widget here so the range fields and EstimatedTime are set from saved
            // settings before the script runs.
            _confWidget = CreateConfigurationWidget();
            IsDefaults = false;
        }

        /// <summary>
        /// Frequencies arrive in Hz and are compared in MHz. With a sub-range, only grid
        /// frequencies inside it are counted. For example, 3 frequencies × 307 s gives 921 s.
        /// </summary>
        private TimeSpan CalculateTime(IEnumerable<int> freq, TimeSpan oneFreq)
        {
            if (!_isFullRangeFreq)
            {
                return TimeSpan.FromSeconds(oneFreq.TotalSeconds *
                                            freq.Count(_ => _ / 1e+6 >= _freqFrom && _ / 1e+6 <= _freqTo));
            }

            return TimeSpan.FromSeconds(oneFreq.TotalSeconds * freq.Count());
        }

        private IScreen CreateConfigurationWidget()
        {
            var wdg = new ControlsGroupViewModel {DisplayName = "Сетка частот"};
            var prm = Caliburn.Micro.IoC.Get<IUserSettingsProvider>();
            // Falls back to a fresh settings object when nothing was saved.
            _freqPrm = prm.GetAllUserSetting<LocSensitivityThresholdDownFreqGrid>() ??
                       new LocSensitivityThresholdDownFreqGrid();

            var cmbFrom = new ComboBoxViewModel()
            {
                DisplayName = "Начало",
                IsEnabled = !_freqPrm.IsFullFreqGrid
            };
            var cmbTo = new ComboBoxViewModel()
            {
                DisplayName = "Конец",
                IsEnabled = !_freqPrm.IsFullFreqGrid
            };

            var cb = new CheckBoxViewModel()
            {
                DisplayName = "Полный диапазон частот",
                IsChecked = _freqPrm.IsFullFreqGrid,
                IsEnabled = true
            };

            // Grid entries pair a display name (Key) with a frequency in Hz (Value); every Tag and
            // range value below is Value / 1e6.
            var avFreq = ArincWord033.GetAvailableFrequencies(EIlsWorkModeEnum.Ils);

            // Toggling the full-range box enables the combo boxes only for a sub-range, saves the
            // choice, shows either the saved bounds or the grid ends, and recalculates the time.
            _subscription.Push(cb.OnChecked.Subscribe(a =>
            {
                _isFullRangeFreq = a;
                cmbFrom.IsEnabled = !a;
                cmbTo.IsEnabled = !a;

                _freqPrm.IsFullFreqGrid = a;
                prm.SetAllUserSetting(_freqPrm);

                if (!_isFullRangeFreq)
                {
                    ScriptResultsKeyValue[FreqFromKey] = new[] {GetStringValue(_freqFrom)};
                    ScriptResultsKeyValue[FreqToKey] = new[] {GetStringValue(_freqTo)};
                }
                else
                {
                    ScriptResultsKeyValue[FreqFromKey] = new[] {GetStringValue(avFreq.FirstOrDefault().Value / 1e+6)};
                    ScriptResultsKeyValue[FreqToKey] = new[] {GetStringValue(avFreq.LastOrDefault().Value / 1e+6)};
                }

                // Called after _isFullRangeFreq is updated, because CalculateTime reads that field
                // and the range fields.
                EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value),
                    TimeSpan.FromMinutes(5).Add(TimeSpan.FromSeconds(7)));

                // Notifies listeners that the total time has changed.
                Buble(new TotalTimeChanged());
            }));

            // Restores the saved range before the initial key values and time are computed from
            // it.
            _freqFrom = _freqPrm.FreqFrom;
            _freqTo = _freqPrm.FreqTo;
            _isFullRangeFreq = _freqPrm.IsFullFreqGrid;

            ScriptResultsKeyValue[FreqFromKey] = new[] {GetStringValue(_isFullRangeFreq ? avFreq.FirstOrDefault().Value / 1e+6 : _freqFrom)};
            ScriptResultsKeyValue[FreqToKey] = new[] {GetStringValue(_isFullRangeFreq ? avFreq.LastOrDefault().Value / 1e+6 : _freqTo)};

            EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value),
                TimeSpan.FromMinutes(5).Add(TimeSpan.FromSeconds(7)));

            // Each combo box gets its own item instances; items are matched by Tag with a 0.001
            // MHz tolerance because the values are doubles.
            var itemsFrom = avFreq
                .Select(a => new ComboBoxItemViewModel() {DisplayName = a.Key, Tag = a.Value / 1e+6}).ToArray();
            var itemsTo = avFreq
                .Select(a => new ComboBoxItemViewModel() {DisplayName = a.Key, Tag = a.Value / 1e+6}).ToArray();

            cmbFrom.Items.AddRange(itemsFrom);
            cmbTo.Items.AddRange(itemsTo);

            cmbFrom.SelectedItem = itemsFrom.FirstOrDefault(a => Math.Abs((double) a.Tag - _freqPrm.FreqFrom) < 0.001);
            cmbTo.SelectedItem = itemsTo.FirstOrDefault(a => Math.Abs((double) a.Tag - _freqPrm.FreqTo) < 0.001);

            // A new start frequency is saved and shown. If it passes the end, the end is raised to
            // equal it; for example, From 110.1 with To 109.5 gives To 110.1. The end list is then
            // rebuilt with only frequencies at or above the new start.
            _subscription.Push(cmbFrom.OnSelected.Subscribe(a =>
            {
                if (_isInternalChange)
                {
                    return;
                }

                _freqFrom = (double) a.Tag;
                _freqPrm.FreqFrom = _freqFrom;
                if (_freqTo < _freqFrom)
                {
                    _freqTo = _freqFrom;
                    _freqPrm.FreqTo = _freqTo;
                    ScriptResultsKeyValue[FreqToKey] = new[] {GetStringValue(_freqTo)};
                }
                prm.SetAllUserSetting(_freqPrm);
                ScriptResultsKeyValue[FreqFromKey] = new[] {GetStringValue(_freqFrom)};

                // Guards the rebuild: clearing and reselecting cmbTo must not run cmbTo's own
                // handler.
                _isInternalChange = true;
                cmbTo.Items.Clear();
                cmbTo.Items.AddRange(avFreq.Where(__ => __.Value / 1e+6 >= _freqFrom).Select(__ =>
                    new ComboBoxItemViewModel() {DisplayName = __.Key, Tag = __.Value / 1e+6}));

                cmbTo.SelectedItem = cmbTo.Items.FirstOrDefault(__ => Math.Abs((double) __.Tag - _freqTo) < 0.001);

                EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value),
                    TimeSpan.FromMinutes(5).Add(TimeSpan.FromSeconds(7)));

                Buble(new TotalTimeChanged());
                _isInternalChange = false;
            }));
            // Mirror of the start handler: a new end lowers the start when needed, and the start
            // list is limited to frequencies at or below the end.
            _subscription.Push(cmbTo.OnSelected.Subscribe(a =>
            {
                if (_isInternalChange)
                {
                    return;
                }

                _freqTo = (double) a.Tag;
                _freqPrm.FreqTo = _freqTo;
                if (_freqFrom > _freqTo)
                {
                    _freqFrom = _freqTo;
                    _freqPrm.FreqFrom = _freqFrom;
                    ScriptResultsKeyValue[FreqFromKey] = new[] {GetStringValue(_freqFrom)};
                }
                prm.SetAllUserSetting(_freqPrm);
                ScriptResultsKeyValue[FreqToKey] = new[] {GetStringValue(_freqTo)};

                _isInternalChange = true;
                cmbFrom.Items.Clear();
                cmbFrom.Items.AddRange(avFreq.Where(__ => __.Value / 1e+6 <= _freqTo).Select(__ =>
                    new ComboBoxItemViewModel() {DisplayName = __.Key, Tag = __.Value / 1e+6}));

                cmbFrom.SelectedItem = cmbFrom.Items.FirstOrDefault(__ => Math.Abs((double) __.Tag - _freqFrom) < 0.001);
                EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value),
                    TimeSpan.FromMinutes(5).Add(TimeSpan.FromSeconds(7)));

                Buble(new TotalTimeChanged());
                _isInternalChange = false;
            }));

            wdg.Items.AddRange(new List<IScreen>()
            {
                cb,
                cmbFrom,
                cmbTo,
            });

            return wdg;
        }

        public override IScreen GetConfigureViewModel()
        {
            return _confWidget;
        }

        public override void Dispose()
        {
            // Disposes every stored subscription before the base cleanup.
            _subscription.ForEach(a => a?.Dispose());
            base.Dispose();
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        protected override void MakeDefautlScriptResult()
        {
            // Placeholder Dash entries so every key exists before a run.
            ScriptResultsKeyValue.Add(ResultKey, new[] {Dash});
            ScriptResultsKeyValue.Add(FreqFromKey, new[] {Dash});
            ScriptResultsKeyValue.Add(FreqToKey, new[] {Dash});

            // One slot per available grid frequency. A sub-range run fills only its own slots, and
            // the others keep Dash.
            var len = new ArincWord033(Lib).GetAvailableFreqCount(EIlsWorkModeEnum.Ils);

            var fdu = new string[len];
            var sdu = new string[len];
            var adu = new string[len];
            var du = new string[len];

            for (var i = 0; i < len; i++)
            {
                fdu[i] = Dash;
                sdu[i] = Dash;
                adu[i] = Dash;
                du[i] = Dash;
            }

            ScriptResultsKeyValue.Add(FDURes, fdu);
            ScriptResultsKeyValue.Add(SDURes, sdu);
            ScriptResultsKeyValue.Add(ADURes, adu);
            ScriptResultsKeyValue.Add(DURes, du);

            // Replaces the Dash range values with the current full-grid ends or the saved
            // sub-range.
            var avFreq = ArincWord033.GetAvailableFrequencies(EIlsWorkModeEnum.Ils);
            ScriptResultsKeyValue[FreqFromKey] = new[] {GetStringValue(_isFullRangeFreq ? avFreq.FirstOrDefault().Value / 1e+6 : _freqFrom)};
            ScriptResultsKeyValue[FreqToKey] = new[] {GetStringValue(_isFullRangeFreq ? avFreq.LastOrDefault().Value / 1e+6 : _freqTo)};
        }

        /// <summary>
        /// Bisection for a level at which the DDM measurement stays within tolerance, with
        /// levelFrom as the low bound and levelTo as the high bound. A pass at the midpoint moves
        /// the search down, and a fail moves it up. From 0.5..1000 the first tries are 500.25 and
        /// then 250.375 or 750.125. About ten halvings bring the interval to MinDiffLvl.
        /// </summary>
        private async Task<double> FindStartLevel(double levelFrom, double levelTo, RruOutputChannel ch,
            ProgressCallback progress)
        {
            var level = levelFrom + (levelTo - levelFrom) / 2;

            // Each probe waits 2 s for the receiver to settle, then checks the measurement for 5
            // s.
            await Gspn1AscdHelper.SetLocPower(Generator.Driver, level, progress);
            await Wait(2);
            var result = await CheckRruMeasureInRange(ch, 5, progress);
            if (result)
            {
                // Returns the passing midpoint once the lower gap is small enough.
                if (level - levelFrom <= MinDiffLvl)
                {
                    return level;
                }

                return await FindStartLevel(levelFrom, level, ch, progress);
            }
            
            // After a failed probe, power goes back to LevelStart before the higher half is
            // searched.
            await Gspn1AscdHelper.SetLocPower(Generator.Driver, LevelStart, progress);
            // Returns the upper bound, which is either LevelStart or a midpoint that already
            // passed.
            if (levelTo - level <= MinDiffLvl)
            {
                return levelTo;
            }

            return await FindStartLevel(level, levelTo, ch, progress);
        }

        /// <summary>
        /// Lowers the level by about 4.8% per step: 10 → 9.524 → 9.070.
        /// </summary>
        private void DecrenentLevel(ref double level)
        {
            level = level / 1.05;
        }

        /// <summary>
        /// Returns the position of value in data within 0.001, or -1. In ScriptBody the range is
        /// drawn from avFreq itself, so a match exists.
        /// </summary>
        private int GetIndex(IReadOnlyList<double> data, double value)
        {
            for (var i = 0; i < data.Count; i++)
            {
                if (Math.Abs(data[i] - value) < 0.001)
                {
                    return i;
                }
            }

            return -1;
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // All three receiver and ASCD parameters are needed to pick the channel to read and
            // the output to drive.
            if (!Param.RruOutputChannel.HasValue || !Param.SourceID.HasValue || !Param.AscdOutputSelection.HasValue)
            {
                progress("Необходим хотя бы один рабочий выход БРП");
                return ScriptResult.Error;
            }

            var sensGrid = new List<SensData>();
            var word033 = new ArincWord033(Lib) {SourceId = Param.SourceID.Value};

            // Setup order: standby, generator defaults, the 35 DDM, commutation to ILS, and only
            // then RF on.
            await SetStandbyMode(progress, CurrDevTypeEnum.Ils);

            await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Ils, progress,
                PublishGeneratorData);
            await Generator.Driver.SetDdm(Ddm);
            await Wait(.5);

            await Ascd.Driver.SetGeneratorCommutation(EGeneratorCommutationEnum.Ils);

            await Gspn1AscdHelper.RfOn(Generator.Driver, progress);

            // Copies of the placeholder arrays; they are filled per frequency and written back
            // after the loop, including after cancellation.
            var fdu = ScriptResultsKeyValue[FDURes].ToArray();
            var sdu = ScriptResultsKeyValue[SDURes].ToArray();
            var adu = ScriptResultsKeyValue[ADURes].ToArray();
            var du = ScriptResultsKeyValue[DURes].ToArray();

            var avFreq = ArincWord033.GetAvailableFrequencies(EIlsWorkModeEnum.Ils)
                .Select(a => a.Value / 1e+6).ToArray();
            IEnumerable<double> range;

            if (_isFullRangeFreq)
            {
                range = avFreq;
            }
            else
            {
                // Sub-range selection keeps the grid order of avFreq.
                range = avFreq.Where(a => a >= _freqFrom && a <= _freqTo);
            }

            foreach (var freq in range)
            {
                // Slot in the result arrays, taken from the full grid rather than from the
                // position within the range.
                var index = GetIndex(avFreq, freq);
                
                    
                if (cancel.IsCancellationRequested)
                {
                    break;
                }

                word033.Frequence = freq;
                // Sends word 033 with the new frequency cyclically to the selected ASCD output
                // before the generator is retuned.
                await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word033, Param.AscdOutputSelection.Value, progress);

                var sensValue = new SensData() {Freq = word033.Frequence};

                await Gspn1AscdHelper.SetFrequency(Generator.Driver, word033.Frequence, progress);

                var level = LevelStart;
                await Gspn1AscdHelper.SetLocPower(Generator.Driver, level, progress, PublishGeneratorData);

                // At full power the receiver gets 5 s to lock before it is checked.
                await Wait(5);

                // Only a receiver that reports Triggered at full power gets a bisected start
                // level.
                var rruState = await CheckRruTriggered(Param.RruOutputChannel.Value, 1, progress);
                if (rruState)
                {
                    level = await FindStartLevel(LevelStop, LevelStart, Param.RruOutputChannel.Value, progress);
                }
                else
                {
                    // Without Triggered, the level becomes 0.5 / 1.05 ≈ 0.476, below LevelStop.
                    // All three loops are skipped, every threshold stays -1, and the frequency
                    // fails.
                    level = LevelStop;
                    DecrenentLevel(ref level);
                }

                // First descent: steps down until the DDM statistics leave ±0.77. The three loops
                // share level, so each later search continues from where the previous one stopped,
                // and the thresholds come out non-increasing.
                while (level >= LevelStop)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }

                    await Gspn1AscdHelper.SetLocPower(Generator.Driver, level, progress, PublishGeneratorData);
                    await Wait(.5);
                    var stats = await CheckRruMeasureInRange(Param.RruOutputChannel.Value, 1, progress);

                    if (!stats)
                    {
                        // Records the first failing level minus LevelStep, not the last passing
                        // level.
                        sensValue.AccurateDetect = level - LevelStep;
                        adu[index] = GetStringValue(level - LevelStep);
                        progress($"Уровень детектирования точностью 0.77 %: {GetStringValue(level - LevelStep)} мкВ ({GetStringValue(word033.Frequence)} МГц)");
                        break;
                    }

                    DecrenentLevel(ref level);
                }

                if (cancel.IsCancellationRequested)
                {
                    break;
                }

                // Second descent: finds the level where the SSM leaves Triggered at some point
                // within 5 s.
                while (level >= LevelStop)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }

                    await Gspn1AscdHelper.SetLocPower(Generator.Driver, level, progress, PublishGeneratorData);
                    await Wait(.5);
                    var triggerState = await CheckRruNotTriggered(Param.RruOutputChannel.Value, 5, progress);

                    if (triggerState)
                    {
                        sensValue.StableDetect = level - LevelStep;
                        sdu[index] = GetStringValue(level - LevelStep);
                        progress($"Уровень стабильного детектирования: {GetStringValue(level - LevelStep)} мкВ ({GetStringValue(word033.Frequence)} МГц)");
                        break;
                    }

                    DecrenentLevel(ref level);
                }

                // Pass needs both the stable threshold ≤ 3 and the accurate threshold ≤ 7.5, and
                // both must have been found; the first-detect level found below has no effect on
                // the result.
                sensValue.Result = sensValue.StableDetect <= 3 && sensValue.AccurateDetect <= 7.5 &&
                                   Math.Abs(sensValue.StableDetect + 1) > 0.001 &&
                                   Math.Abs(sensValue.AccurateDetect + 1) > 0.001
                    ? ScriptResult.Passed
                    : ScriptResult.Failed;

                ResultCollection.Add(sensValue.Result);
                du[index] = ScriptResultHalper.GetDisplayName(sensValue.Result);

                if (cancel.IsCancellationRequested)
                {
                    break;
                }

                // Third descent: finds the level where no Triggered reading appears within 1 s.
                while (level >= LevelStop)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }

                    await Gspn1AscdHelper.SetLocPower(Generator.Driver, level, progress, PublishGeneratorData);
                    await Wait(.5);
                    var triggerState = await CheckRruTriggered(Param.RruOutputChannel.Value, 1, progress);

                    if (!triggerState)
                    {
                        sensValue.FirstDetect = level - LevelStep;
                        fdu[index] = GetStringValue(level - LevelStep);
                        progress($"Уровень начала детектирования: {GetStringValue(level - LevelStep)} мкВ ({GetStringValue(word033.Frequence)} МГц)");
                        break;
                    }

                    DecrenentLevel(ref level);
                }

                // A threshold never reached is shown as '>' followed by the level where the
                // descent ended.
                if (Math.Abs(sensValue.FirstDetect + 1) < 0.001)
                {
                    fdu[index] = $">{GetStringValue(level)}";
                }

                if (Math.Abs(sensValue.StableDetect + 1) < 0.001)
                {
                    sdu[index] = $">{GetStringValue(level)}";
                }

                if (Math.Abs(sensValue.AccurateDetect + 1) < 0.001)
                {
                    adu[index] = $">{GetStringValue(level)}";
                }

                sensGrid.Add(sensValue);

                if (cancel.IsCancellationRequested)
                {
                    break;
                }
            }

            // Results are stored before RF is turned off, so a cancelled run keeps the frequencies
            // it completed.
            ScriptResultsKeyValue[FDURes] = fdu;
            ScriptResultsKeyValue[SDURes] = sdu;
            ScriptResultsKeyValue[ADURes] = adu;
            ScriptResultsKeyValue[DURes] = du;


            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
            await Wait(.5);

            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Loc, progress);

            // Cancellation reports Error whatever the per-frequency results were.
            var result = cancel.IsCancellationRequested
                ? ScriptResult.Error
                : GetMinResult();

            ScriptResultsKeyValue[ResultKey] = new[] {ScriptResultHalper.GetDisplayName(result)};
            return result;
        }

        /// <summary>
        /// Polls word 173 of the channel for period seconds. It returns true at the first Triggered
        /// SSM. It returns false if no Triggered reading arrives before the period ends, or at once
        /// when the word is not updated. The do-while reads at least once even with a zero period.
        /// </summary>
        protected async Task<bool> CheckRruTriggered(RruOutputChannel channel, double period = 3,
            ProgressCallback progress = null)
        {
            // Lets callers omit the progress callback.
            progress = progress ?? delegate { };

            // The deadline is fixed before the first wait, so time spent waiting for word updates
            // counts toward period.
            var outTime = DateTime.Now + TimeSpan.FromSeconds(period);
            RruState state;
            SArincWord173 word173;
            do
            {
                var upd = await IsWordUpdatedIls(a => a.Word173.Exist, progress);
                if (upd)
                {
                    word173 = channel == RruOutputChannel.Channel1
                        ? (await Ascd.Driver.ArincWordsIls()).Channel1.Word173
                        : (await Ascd.Driver.ArincWordsIls()).Channel2.Word173;

                    switch (word173.Word.Ssm)
                    {
                        case ESsmBNREnum.TestFail:
                            state = RruState.TestFail;
                            break;
                        case ESsmBNREnum.Standby:
                            state = RruState.Standby;
                            break;
                        case ESsmBNREnum.TestOk:
                            state = RruState.TestOk;
                            break;
                        case ESsmBNREnum.Triggered:
                            progress($"Состояние БРП: '{word173.Word.SsmGetInstance().GetBitfieldStringValue()}'");
                            return true;
                        default:
                            // An SSM value outside the four handled states aborts the check with
                            // an exception.
                            throw new ArgumentOutOfRangeException();
                    }

                    // Readings are taken about every 100 ms.
                    await Task.Delay(100);
                }
                else
                {
                    progress("Состояние БРП: Неизвестно");
                    return false;
                }
            } while (DateTime.Now <= outTime);

            if (state == RruState.Triggered)
            {
                progress($"Состояние БРП: '{word173.Word.SsmGetInstance().GetBitfieldStringValue()}'");
            }

            // The Triggered case has already returned inside the loop, so the loop's exit yields
            // false here.
            return state == RruState.Triggered;
        }


        /// <summary>
        /// Inverse of CheckRruTriggered: returns true at the first SSM other than Triggered, and
        /// false when the SSM stays Triggered for the whole period or the word is not updated. With
        /// period 5, the SSM must be Triggered on every reading for 5 s to count as stable.
        /// </summary>
        protected async Task<bool> CheckRruNotTriggered(RruOutputChannel channel, double period = 3,
            ProgressCallback progress = null)
        {
            progress = progress ?? delegate { };

            var outTime = DateTime.Now + TimeSpan.FromSeconds(period);
            RruState state;
            SArincWord173 word173;
            do
            {
                var upd = await IsWordUpdatedIls(a => a.Word173.Exist, progress);
                if (upd)
                {
                    word173 = channel == RruOutputChannel.Channel1
                        ? (await Ascd.Driver.ArincWordsIls()).Channel1.Word173
                        : (await Ascd.Driver.ArincWordsIls()).Channel2.Word173;
                    switch (word173.Word.Ssm)
                    {
                        case ESsmBNREnum.TestFail:
                            progress($"Состояние БРП: '{word173.Word.SsmGetInstance().GetBitfieldStringValue()}'");
                            return true;
                        case ESsmBNREnum.Standby:
                            progress($"Состояние БРП: '{word173.Word.SsmGetInstance().GetBitfieldStringValue()}'");
                            return true;
                        case ESsmBNREnum.TestOk:
                            progress($"Состояние БРП: '{word173.Word.SsmGetInstance().GetBitfieldStringValue()}'");
                            return true;
                        case ESsmBNREnum.Triggered:
                            state = RruState.Triggered;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    await Task.Delay(100);
                }
                else
                {
                    progress("Состояние БРП: Неизвестно");
                    return false;
                }
            } while (DateTime.Now <= outTime);

            if (state == RruState.Triggered)
            {
                progress($"Состояние БРП: '{word173.Word.SsmGetInstance().GetBitfieldStringValue()}'");
            }

            // Reached only after every reading in the period was Triggered, so the result is
            // false.
            return state != RruState.Triggered;
        }

        /// <summary>
        /// Resets the ASCD statistics, then polls the min/max of word 173 until the period ends. It
        /// returns false as soon as either extreme differs from Ddm by more than 0.77 percentage
        /// points.
        /// </summary>
        private async Task<bool> CheckRruMeasureInRange(RruOutputChannel channel, double period = 10,
            ProgressCallback progress = null)
        {
            // The deadline includes the 0.5 s settle and the update wait. If they use up the
            // period, the loop never runs, and the default MaxErr of 1 makes the result false.
            var exitTime = DateTime.Now + TimeSpan.FromSeconds(period);
            var result = new Stats();
            await Ascd.Driver.ResetStatistics();
            await Wait(.5);
            var updated = await IsWordUpdatedIls(a => a.Word173.Exist, progress);
            if (!updated)
            {
                // A missing word update counts as out of range.
                return false;
            }

            while (exitTime >= DateTime.Now)
            {
                var stats = channel == RruOutputChannel.Channel1
                    ? (await Ascd.Driver.ArincWordValueStatistics()).Channel1.Word173
                    : (await Ascd.Driver.ArincWordValueStatistics()).Channel2.Word173;

                // Statistics are fractions, scaled by 100 to percent. For example, min 0.346 and
                // max 0.355 give 34.6 and 35.5, that is MinRel -0.4 and MaxRel 0.5. Diff stays
                // unscaled.
                result = new Stats()
                {
                    Ddm = Ddm,
                    Max = stats.MaxValue * 100,
                    Min = stats.MinValue * 100,
                    MaxRel = stats.MaxValue * 100 - Ddm,
                    MinRel = stats.MinValue * 100 - Ddm,
                    Diff = stats.MaxValue - stats.MinValue
                };

                // Keeps the signed deviation with the larger magnitude; in the example above this
                // is 0.5, which passes.
                result.MaxErr = Math.Abs(result.MinRel) > Math.Abs(result.MaxRel) ? result.MinRel : result.MaxRel;

                if (Math.Abs(result.MaxErr) > 0.77)
                {
                    return false;
                }

                await Task.Delay(100);
            }

            // Re-checks the last reading after the period ends.
            return Math.Abs(result.MaxErr) <= 0.77;
        }
    }
}
