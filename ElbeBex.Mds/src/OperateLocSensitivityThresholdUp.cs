/*
 * Measures three receiver sensitivity levels at each selected operating frequency by raising the
 * generator level step by step. ScriptBody sets up the generator and switching, then sets each
 * frequency through cyclic ARINC word 033 sending. It then ramps the level while reading word 173
 * from the chosen receiver output channel, through its SSM and its value statistics. Per-frequency
 * strings go into four arrays that are indexed by position in the available frequency list and
 * stored back into ScriptResultsKeyValue when the loop ends. A configuration widget picks either
 * the full frequency grid or a From/To subrange. That choice is saved to user settings and feeds
 * both the estimated run time and the frequencies ScriptBody visits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using NLog;
using Tormeno.Net.Desc;
using Net.Services.Mds;
using Net.Services.ASCD;
using Net.Services.Gspn1;
using Net.Services.Gspn1.Cuba;
using ElbeBex.Core;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
    public class OperateLocSensitivityThresholdUp : ScriptBase
    {
        private const double MinDiffLvl = 1;
        private readonly IScreen _confWidget;
        /// <summary>
        /// LevelStart and LevelStop bound every search, in the units the progress messages label as
        /// microvolts. Ramps grow the level by 5% per step through IncrenentLevel.
        /// </summary>
        private const double LevelStart = 0.5;
        private const double LevelStep = 0.1;
        private const double LevelStop = 1000;
        /// <summary>
        /// The generator is set to this DDM. CheckRruMeasureInRange subtracts the same value from
        /// the scaled word 173 statistics to get the error.
        /// </summary>
        private const double Ddm = 35;
        /// <summary>
        /// Thresholds found at one frequency. A value of -1 means the ramp never reached that
        /// condition, and the pass check and the "&gt;" display both test for it.
        /// </summary>
        private class SensData
        {
            public double Freq;
            public double FirstDetectUp = -1;
            public double StableDetectUp = -1;
            public double AccurateDetectUp = -1;
            public ScriptResult Result;
        }
        /// <summary>
        /// One snapshot of word 173 statistics. MaxErr starts at 1, which is above the 0.77
        /// tolerance, so if the polling loop takes no sample the range check fails.
        /// </summary>
        private class Stats
        {
            public double Ddm;
            public double Min;
            public double Max;
            public double MinRel;
            public double MaxRel;
            public double Diff;
            public double MaxErr = 1;
            public ScriptResult Result;
        }
        /// <summary>
        /// ResultKey holds the overall verdict. The next four keys hold string arrays with one slot
        /// per available frequency for first, stable and accurate detection and the per-frequency
        /// verdict.
        /// </summary>
        private const string ResultKey = "LocSensUp_r";   
        private const string FDURes = "fUL";
        private const string SDURes = "sUL";
        private const string ADURes = "aUL";
        private const string DURes = "UL_r";

        private const string FreqFromKey = "LfrStartUp";
        private const string FreqToKey = "LfrStopUp";
        /// <summary>
        /// Set while one combo handler repopulates the other combo, so the other combo's OnSelected
        /// handler returns early and the two handlers do not feed back into each other.
        /// </summary>
        private bool _isInternalChange;
        private LocSensitivityThresholdUpFreqGrid _freqPrm;
        /// <summary>
        /// Bounds are in MHz. These defaults are replaced by the persisted settings in
        /// CreateConfigurationWidget.
        /// </summary>
        private double _freqFrom = 108.1;
        private double _freqTo = 111.95;
        /// <summary>
        /// Holds every widget subscription so Dispose can release them all.
        /// </summary>
        private readonly Stack<IDisposable> _subscription = new Stack<IDisposable>();
        private bool _isFullRangeFreq = true;

        public OperateLocSensitivityThresholdUp(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, true, false)
        {
            Name = "Режим 'Работа'. Loc. Чувствительность приемника. Повышение уровня";
            Description = "Определение границ 'схватывания', устойчивого детектирования и начала измерения РГМ с заданной точностью в рабочей сетке частот";

            IsNeedConfiguration = true;
            _confWidget = CreateConfigurationWidget();
        }
       
        /// <summary>
        /// Frequencies arrive in Hz and are divided by 1e6 to compare with the MHz bounds. Example:
        /// 10 frequencies inside 108.1–111.95 at 2 min 28 s each give 10 × 148 s = 1480 s. With the
        /// full range, every frequency counts.
        /// </summary>
        private TimeSpan CalculateTime(IEnumerable<int> freq, TimeSpan oneFreq)
        {
            if (!_isFullRangeFreq)
                return TimeSpan.FromSeconds(oneFreq.TotalSeconds * freq.Count(__ => __ / 1e6 >= _freqFrom && __ / 1e6 <= _freqTo));
            return TimeSpan.FromSeconds(oneFreq.TotalSeconds * freq.Count());
        }

        /// <summary>
        /// Builds the checkbox and the From/To combos and wires their events to shared fields,
        /// persisted settings and the FreqFromKey/FreqToKey result entries. Each change
        /// recalculates EstimatedTime and bubbles TotalTimeChanged.
        /// </summary>
        private IScreen CreateConfigurationWidget()
        {
            var freqGroup = new ControlsGroupViewModel() { DisplayName = "Сетка частот" };

            var settingsProvider = IoC.Get<IUserSettingsProvider>();
            // With no stored settings, a fresh settings object supplies the initial bounds and the
            // full-grid flag.
            _freqPrm = settingsProvider.GetAllUserSetting<LocSensitivityThresholdUpFreqGrid>(false) ??
                       new LocSensitivityThresholdUpFreqGrid();

            var cmbFrom = new ComboBoxViewModel() {DisplayName = "Начало", IsEnabled = !_freqPrm.IsFullFreqGrid};
            var cmbTo = new ComboBoxViewModel() {DisplayName = "Конец", IsEnabled = !_freqPrm.IsFullFreqGrid};

            var chkFullFreq = new CheckBoxViewModel()
            {
                DisplayName = "Полный диапазон частот",
                IsChecked = _freqPrm.IsFullFreqGrid,
                IsEnabled = true
            };

            // Pairs of display name (Key) and frequency in Hz (Value). Their order decides the
            // first/last bounds in full-range mode and the result array slots.
            var avFreq = ArincWord033.GetAvailableFrequencies(EIlsWorkModeEnum.Работа);
            // Toggling full range disables the combos and saves the flag. The shown bounds switch
            // between the chosen subrange and the first and last available frequencies.
            _subscription.Push(chkFullFreq.OnChecked.Subscribe(a =>
            {
                _isFullRangeFreq = a;
                cmbFrom.IsEnabled = !a;
                cmbTo.IsEnabled = !a;

                _freqPrm.IsFullFreqGrid = a;
                settingsProvider.SetAllUserSetting<LocSensitivityThresholdUpFreqGrid>(_freqPrm);

                if (!_isFullRangeFreq)
                {
                    ScriptResultsKeyValue[FreqFromKey] = new[] { GetStringValue(_freqFrom, 2) };
                    ScriptResultsKeyValue[FreqToKey] = new[] { GetStringValue(_freqTo, 2) };
                }
                else
                {
                    ScriptResultsKeyValue[FreqFromKey] = new[] { GetStringValue(avFreq.FirstOrDefault().Value / 1e6, 2) };
                    ScriptResultsKeyValue[FreqToKey] = new[] { GetStringValue(avFreq.LastOrDefault().Value / 1e6, 2) };
                }

                // Every recalculation uses 2 min 28 s per frequency.
                EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value), TimeSpan.FromMinutes(2).Add(TimeSpan.FromSeconds(28)));
                this.Buble(new TotalTimeChanged());
            }));

            // Seeds the working bounds and mode from settings before the result entries and time
            // estimate below are computed from them.
            _freqFrom = _freqPrm.FreqFrom;
            _freqTo = _freqPrm.FreqTo;
            _isFullRangeFreq = _freqPrm.IsFullFreqGrid;

            ScriptResultsKeyValue[FreqFromKey] = new[] { GetStringValue(_freqFrom, 2) };
            ScriptResultsKeyValue[FreqToKey] = new[] { GetStringValue(_freqTo, 2) };
            EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value), TimeSpan.FromMinutes(2).Add(TimeSpan.FromSeconds(28)));

            var itemsFrom = avFreq.Select(a => new ComboBoxItemViewModel()
            {
                DisplayName = a.Key,
                Tag = a.Value/1e6
            })
            .ToArray();

            var itemsTo = avFreq.Select(a => new ComboBoxItemViewModel()
            {
                DisplayName = a.Key,
                Tag = a.Value / 1e6
            })
            .ToArray();

            cmbFrom.Items.AddRange(itemsFrom);
            cmbTo.Items.AddRange(itemsTo);

            // Tags are doubles, so a 0.001 MHz tolerance matches the saved bound. If nothing
            // matches, the combo is left with no selection.
            cmbFrom.SelectedItem = itemsFrom.FirstOrDefault(a => Math.Abs((double) a.Tag - _freqPrm.FreqFrom) < 0.001);
            cmbTo.SelectedItem = itemsTo.FirstOrDefault(a => Math.Abs((double)a.Tag - _freqPrm.FreqTo) < 0.001);

            // A new start is set, and the end is clamped up to it if needed. The end combo is then
            // rebuilt with only frequencies at or above the start. Because of the clamp, the
            // current end is always among those items and can be reselected.
            _subscription.Push(cmbFrom.OnSelected.Subscribe(a =>
            {
                if (_isInternalChange)
                    return;

                _freqFrom = (double) a.Tag;
                _freqPrm.FreqFrom = _freqFrom;
                // Example: with the end at 109.1 and 110.1 chosen as the start, the end becomes
                // 110.1 too, and both are saved.
                if (_freqTo < _freqFrom)
                {
                    _freqTo = _freqFrom;
                    _freqPrm.FreqTo = _freqTo;
                    ScriptResultsKeyValue[FreqToKey] = new[] { GetStringValue(_freqTo, 2) };
                }

                settingsProvider.SetAllUserSetting<LocSensitivityThresholdUpFreqGrid>(_freqPrm);
                ScriptResultsKeyValue[FreqFromKey] = new[] { GetStringValue(_freqFrom, 2) };

                // Raised before Items.Clear and the reselection so the end combo's handler ignores
                // the changes made here. It is cleared only after the time estimate.
                _isInternalChange = true;
                cmbTo.Items.Clear();
                cmbTo.Items.AddRange(avFreq.Where(__ => __.Value/1e6 >= _freqFrom)
                    .Select(__ => new ComboBoxItemViewModel()
                    {
                        DisplayName = __.Key,
                        Tag = __.Value/1e6
                    }));

                cmbTo.SelectedItem = cmbTo.Items.FirstOrDefault(__ => Math.Abs((double) __.Tag - _freqTo) < 0.001);

                EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value),
                    TimeSpan.FromMinutes(2).Add(TimeSpan.FromSeconds(28)));
                this.Buble(new TotalTimeChanged());

                _isInternalChange = false;
            }));

            // Mirrors the start handler. The start is clamped down to the new end, and the start
            // combo is rebuilt with only frequencies at or below the end.
            _subscription.Push(cmbTo.OnSelected.Subscribe(a =>
            {
                if (_isInternalChange)
                    return;

                _freqTo = (double) a.Tag;
                _freqPrm.FreqTo = _freqTo;
                if (_freqFrom > _freqTo)
                {
                    _freqFrom = _freqTo;
                    _freqPrm.FreqFrom = _freqFrom;
                    ScriptResultsKeyValue[FreqFromKey] = new[] { GetStringValue(_freqFrom, 2) };
                }

                settingsProvider.SetAllUserSetting<LocSensitivityThresholdUpFreqGrid>(_freqPrm);
                ScriptResultsKeyValue[FreqToKey] = new[] { GetStringValue(_freqTo, 2) };

                _isInternalChange = true;
                cmbFrom.Items.Clear();
                cmbFrom.Items.AddRange(avFreq.Where(__ => __.Value / 1e6 <= _freqTo)
                    .Select(__ => new ComboBoxItemViewModel()
                    {
                        DisplayName = __.Key,
                        Tag = __.Value / 1e6
                    }));


                cmbFrom.SelectedItem = cmbFrom.Items.FirstOrDefault(__ => Math.Abs((double) __.Tag - _freqFrom) < 0.001);
                EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value),
                    TimeSpan.FromMinutes(2).Add(TimeSpan.FromSeconds(28)));
                this.Buble(new TotalTimeChanged());
                _isInternalChange = false;
            }));

            freqGroup.Items.AddRange(new List<IScreen>()
            {
                chkFullFreq,
                cmbFrom,
                cmbTo
            });

            return freqGroup;
        }

        public override IScreen GetConfigureViewModel()
        {
            return _confWidget;
        }

        /// <summary>
        /// Releases each widget subscription before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            _subscription.ForEach(a => a?.Dispose());
            base.Dispose();
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// Adds dash placeholders for the overall verdict, the bounds and the four per-frequency
        /// arrays. The arrays are sized to the available frequency count so ScriptBody can write by
        /// index. The bounds are then overwritten with the values the current mode actually covers.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(FreqFromKey, new[] { Dash });
            ScriptResultsKeyValue.Add(FreqToKey, new[] { Dash });

            var avFreqCount = new ArincWord033(Lib).GetAvailableFreqCount(EIlsWorkModeEnum.Работа);
            var dp = new string[avFreqCount];
            var rp = new string[avFreqCount];
            var pp = new string[avFreqCount];
            var zp = new string[avFreqCount];

            for (int i = 0; i < avFreqCount; i++)
            {
                dp[i] = Dash;
                rp[i] = Dash;
                pp[i] = Dash;
                zp[i] = Dash;
            }

            ScriptResultsKeyValue.Add(FDURes, dp);
            ScriptResultsKeyValue.Add(SDURes, rp);
            ScriptResultsKeyValue.Add(ADURes, pp);
            ScriptResultsKeyValue.Add(DURes, zp);

            var avFreq = ArincWord033.GetAvailableFrequencies(EIlsWorkModeEnum.Работа);
            ScriptResultsKeyValue[FreqFromKey] = new[] { GetStringValue(_isFullRangeFreq ? avFreq.FirstOrDefault().Value / 1e6 : _freqFrom, 2) };
            ScriptResultsKeyValue[FreqToKey] = new[] { GetStringValue(_isFullRangeFreq ? avFreq.LastOrDefault().Value / 1e6 : _freqTo, 2) };
        }

        /// <summary>
        /// Linear search with a 0.001 tolerance because the values are computed doubles. It returns
        /// -1 if there is no match. ScriptBody only passes values taken from the same array, so a
        /// match is found.
        /// </summary>
        private int GetIndex(IReadOnlyList<double> data, double value)
        {
            for (var i = 0; i < data.Count; i++)
            {
                if (Math.Abs(data[i] - value) < 0.001)
                    return i;
            }

            return -1;
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // All three outputs are dereferenced with .Value later, so the run stops with Error
            // before touching any hardware.
            if (!Param.RruOutputChannel.HasValue || !Param.SourceID.HasValue || !Param.AscdOutputSelection.HasValue)
            {
                progress("Необходим хотя бы один рабочий выход БРП");
                return ScriptResult.Error;
            }

            var sensGrid = new List<SensData>();
            var word033 = new ArincWord033(Lib) {SourceId = Param.SourceID.Value};


            // Setup order: standby, generator defaults, DDM, a 0.5 s settle, switch to Etalon,
            // then RF on. Measurements assume RF is on when the loop starts.
            await SetStandbyMode(progress, CurrDevTypeEnum.IlsLocGlideModulation);

            await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.IlsLocGlideModulation, progress, PublishGeneratorData);
            await Generator.Driver.SetDdm(Ddm);
            await Wait(0.5);
            await Ascd.Driver.SetGeneratorCommutation(EGeneratorCommutationEnum.Etalon);

            await Gspn1AscdHelper.RfOn(Generator.Driver, progress);

            // Works on copies of the placeholder arrays. Slots for frequencies that are skipped or
            // cancelled keep their dashes, and the copies are stored back once after the loop.
            var fdu = ScriptResultsKeyValue[FDURes].ToArray();
            var sdu = ScriptResultsKeyValue[SDURes].ToArray();
            var adu = ScriptResultsKeyValue[ADURes].ToArray();
            var du = ScriptResultsKeyValue[DURes].ToArray();

            var avFreq = ArincWord033.GetAvailableFrequencies(EIlsWorkModeEnum.Работа)
                .Select(a => a.Value/1e6)
                .ToArray();

            // In subrange mode the filter keeps the original order, and each value still maps back
            // to its slot in the full array through GetIndex.
            var enumValues = _isFullRangeFreq ? avFreq : avFreq.Where(a => a >= _freqFrom && a <= _freqTo);
            
            foreach (var freq in enumValues)
            {
                if (cancel.IsCancellationRequested)
                    break;

                var index = GetIndex(avFreq, freq);

                word033.Frequence = freq;
                await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word033, Param.AscdOutputSelection.Value, progress);
                var sensValue = new SensData {Freq = word033.Frequence};

                await Gspn1AscdHelper.SetFrequency(Generator.Driver, word033.Frequence, progress);
                // First probe at the top level, LevelStop, for 5 s. This decides whether a search
                // below is worth doing.
                double level = LevelStop;
                await Gspn1AscdHelper.SetLocPower(Generator.Driver, level, progress, PublishGeneratorData);
                await Wait(5);

                // When the top level triggers, the generator drops to LevelStart with an RF off/on
                // cycle. If 0.5 does not trigger, FindStartLevel bisects for a lower starting
                // point. Otherwise the ramp starts at 0.5.
                if (await CheckRruTriggered(Param.RruOutputChannel.Value, 1, progress))
                {
                    level = 0.5;
                    await Gspn1Helper.SetPowerInuV(Generator.Driver, LevelStart);

                    await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
                    await Wait(5);
                    await Gspn1AscdHelper.SetLocPower(Generator.Driver, 0.5, progress, PublishGeneratorData);
                    await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);

                    if (!await CheckRruTriggered(Param.RruOutputChannel.Value, 1, progress))
                    {
                        var att = await FindStartLevel(LevelStart, LevelStop, Param.RruOutputChannel.Value, progress);
                        level = att;
                    }

                }
                else
                    IncrenentLevel(ref level);

                // First ramp: a single 1 s check per step. The first level that reports a trigger
                // is recorded as the start of detection.
                while (level <= LevelStop)
                {
                    if (cancel.IsCancellationRequested)
                        break;

                    await Gspn1AscdHelper.SetLocPower(Generator.Driver, level, progress, PublishGeneratorData);
                    await Wait(0.5);

                    if (await CheckRruTriggered(Param.RruOutputChannel.Value, 1, progress))
                    {
                        sensValue.FirstDetectUp = level;
                        fdu[index] = GetStringValue(level, 2);
                        progress($"Уровень начала детектирования: {GetStringValue(level, 2)} мкВ ({GetStringValue(word033.Frequence, 2)} МГц)");
                        break;
                    }
                    IncrenentLevel(ref level);
                }

                if (cancel.IsCancellationRequested)
                    break;

                // Continues from the level where detection started, with no extra step. The first
                // level at which the trigger state holds for the whole 5 s check is recorded as
                // stable detection.
                while (level <= LevelStop)
                {
                    if (cancel.IsCancellationRequested)
                        break;

                    await Gspn1AscdHelper.SetLocPower(Generator.Driver, level, progress, PublishGeneratorData);
                    await Wait(0.5);

                    if (!await CheckRruNotTriggered(Param.RruOutputChannel.Value, 5, progress))
                    {
                        sensValue.StableDetectUp = level;
                        sdu[index] = GetStringValue(level, 2);
                        progress($"Уровень стабильного детектирования: {GetStringValue(level, 2)} мкВ ({GetStringValue(word033.Frequence, 2)} МГц)");
                        break;
                    }

                    IncrenentLevel(ref level);
                }

                if (cancel.IsCancellationRequested)
                    break;

                // Third ramp: the first level at which the DDM error stays within 0.77 for 5 s is
                // recorded as accurate detection.
                while (level <= LevelStop)
                {
                    if (cancel.IsCancellationRequested)
                        break;

                    await Gspn1AscdHelper.SetLocPower(Generator.Driver, level, progress, PublishGeneratorData);
                    await Wait(0.5);

                    if (await CheckRruMeasureInRange(Param.RruOutputChannel.Value, 5, progress))
                    {
                        sensValue.AccurateDetectUp = level;
                        adu[index] = GetStringValue(level, 2);
                        progress($"Уровень детектирования точностью 0.77 %: {GetStringValue(level, 2)} мкВ ({GetStringValue(word033.Frequence, 2)} МГц)");
                        break;
                    }

                    IncrenentLevel(ref level);
                }

              
                // Passes only if stable detection is at or below 3 and accurate detection at or
                // below 7.5, and both were found. The -1 tests are needed because -1 itself is at
                // or below both limits.
                sensValue.Result = sensValue.StableDetectUp <= 3 && sensValue.AccurateDetectUp <= 7.5 && 
                                   Math.Abs(sensValue.StableDetectUp + 1) > 0.001 && Math.Abs(sensValue.AccurateDetectUp + 1) > 0.001 ? ScriptResult.Passed : ScriptResult.Failed;


                // A threshold never reached is shown as ">" plus the last level tried. After a
                // full ramp from 0.5, that level is the first 5% step above 1000, about 1010.
                if (Math.Abs(sensValue.FirstDetectUp + 1) < 0.001)
                    fdu[index] = $">{GetStringValue(level, 2)}";

                if (Math.Abs(sensValue.StableDetectUp + 1) < 0.001)
                    sdu[index] = $">{GetStringValue(level, 2)}";

                if (Math.Abs(sensValue.AccurateDetectUp + 1) < 0.001)
                    adu[index] = $">{GetStringValue(level, 2)}";

                // Each frequency adds its own verdict to ResultCollection, and its text is placed
                // in the slot for that frequency.
                ResultCollection.Add(sensValue.Result);
                du[index] = sensValue.Result.GetDisplayName();
                sensGrid.Add(sensValue);

                if (cancel.IsCancellationRequested)
                    break;
            }

            ScriptResultsKeyValue[FDURes] = fdu;
            ScriptResultsKeyValue[SDURes] = sdu;
            ScriptResultsKeyValue[ADURes] = adu;
            ScriptResultsKeyValue[DURes] = du;

            // RF goes off and the generator switching is disconnected even after cancellation. The
            // arrays have already been stored.
            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
            await Wait(0.5);
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Отключен, progress);

            // A cancelled run reports Error whatever the partial results are. Otherwise the
            // verdict comes from GetMinResult.
            var result = cancel.IsCancellationRequested ? ScriptResult.Error : GetMinResult();
            ScriptResultsKeyValue[ResultKey] = new[] { result.GetDisplayName() };

            return result;
        }

        /// <summary>
        /// Geometric step. Example: 0.5, 0.525, 0.55125 and so on, so going from 0.5 to 1000 takes
        /// about 156 steps.
        /// </summary>
        private void IncrenentLevel(ref double level)
        {
            level *= 1.05;
        }

        /// <summary>
        /// Bisection between levelFrom and levelTo, with a 2 s trigger check at the midpoint.
        /// Example: 0.5..1000 first probes 500.25. If it triggers, the search moves to 0.5..500.25;
        /// if not, to 500.25..1000. It stops when the remaining half is 1 or less. The returned
        /// level is either the lower bound or a midpoint that did not trigger, so the ramp
        /// afterwards starts below the threshold.
        /// </summary>
        private async Task<double> FindStartLevel(double levelFrom, double levelTo, RruOutputChannel ch, ProgressCallback progress)
        {
            var level = levelFrom + (levelTo - levelFrom)/2;
            await Gspn1AscdHelper.SetLocPower(Generator.Driver, level, progress);
            await Wait(2);

            // After a trigger, the generator goes back to LevelStart with a 5 s RF off/on cycle,
            // so the next, lower probe does not follow directly from a triggered state.
            if (await CheckRruTriggered(ch, 2, progress))
            {
                await Gspn1Helper.SetPowerInuV(Generator.Driver, LevelStart);

                await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
                await Wait(5);
                await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);

                if (level - levelFrom <= 1)
                    return levelFrom;

                return await FindStartLevel(levelFrom, level, ch, progress);
            }

            if (levelTo - level <= 1)
                return level;

            return await FindStartLevel(level, levelTo, ch, progress);
        }

        /// <summary>
        /// Polls word 173 on the chosen channel about every 100 ms until the period ends. It
        /// returns true as soon as the SSM reads NoComputeData. It returns false when the word is
        /// not updated or when only Fail, Standby or Standard are seen for the whole period.
        /// </summary>
        protected async Task<bool> CheckRruTriggered(RruOutputChannel channel, double period = 3, ProgressCallback progress = null)
        {
            if (progress == null) progress = (m, d) => { };

            var outTime = DateTime.Now + TimeSpan.FromSeconds(period);

            RruState state;
            SArincWord173 word173;
            do
            {
                if (await IsWordUpdatedIls(a => a.Word173.Exist, progress))
                {
                    word173 =
                        channel == RruOutputChannel.Channel1
                            ? (await Ascd.Driver.ArincWordsIls()).Channel1.Word173
                            : (await Ascd.Driver.ArincWordsIls()).Channel2.Word173;

                    // An SSM value outside the four handled cases throws, which ends the script
                    // body.
                    switch (word173.Word.Ssm)
                    {
                        case ESsmBNREnum.Fail:
                            state = RruState.TestFail;
                            break;
                        case ESsmBNREnum.Standby:
                            state = RruState.Standby;
                            break;
                        case ESsmBNREnum.Standard:
                            state = RruState.TestOk;
                            break;
                        case ESsmBNREnum.NoComputeData:
                            progress($"Состояние БРП: '{word173.Word.SsmGetInstance().GetBitfieldStringValue()}'");
                            return true;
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
                progress($"Состояние БРП: '{word173.Word.SsmGetInstance().GetBitfieldStringValue()}'");

            return state == RruState.Triggered;
        }

        /// <summary>
        /// Returns true as soon as any normal state (Fail, Standby, Standard) appears, or when the
        /// word is missing. It returns false only when NoComputeData persists for the whole
        /// period.
        /// </summary>
        protected async Task<bool> CheckRruNotTriggered(RruOutputChannel channel, double period = 3, ProgressCallback progress = null)
        {
            if (progress == null) progress = (m, d) => { };

            var outTime = DateTime.Now + TimeSpan.FromSeconds(period);

            RruState state;
            SArincWord173 word173;
            do
            {
                if (await IsWordUpdatedIls(a => a.Word173.Exist, progress))
                {
                    word173 =
                        channel == RruOutputChannel.Channel1
                            ? (await Ascd.Driver.ArincWordsIls()).Channel1.Word173
                            : (await Ascd.Driver.ArincWordsIls()).Channel2.Word173;

                    switch (word173.Word.Ssm)
                    {
                        case ESsmBNREnum.Fail:
                            progress($"Состояние БРП: '{word173.Word.SsmGetInstance().GetBitfieldStringValue()}'");
                            return true;
                        case ESsmBNREnum.Standby:
                            progress($"Состояние БРП: '{word173.Word.SsmGetInstance().GetBitfieldStringValue()}'");
                            return true;
                        case ESsmBNREnum.Standard:
                            progress($"Состояние БРП: '{word173.Word.SsmGetInstance().GetBitfieldStringValue()}'");
                            return true;
                        case ESsmBNREnum.NoComputeData:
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
                    return true;
                }
            } while (DateTime.Now <= outTime);


            if (state == RruState.Triggered)
                progress($"Состояние БРП: '{word173.Word.SsmGetInstance().GetBitfieldStringValue()}'");


            return state != RruState.Triggered;
        }

        /// <summary>
        /// Resets the ASCD value statistics, waits 0.5 s, then polls the accumulated min/max of
        /// word 173 about every 100 ms until the period ends. A single sample outside the tolerance
        /// returns false at once.
        /// </summary>
        private async Task<bool> CheckRruMeasureInRange(RruOutputChannel channel, double period = 10, ProgressCallback progress = null)
        {
            var exitTime = DateTime.Now + TimeSpan.FromSeconds(period);
            var result = new Stats();

            await Ascd.Driver.ResetStatistics();
            await Wait(0.5);

            // If the word is missing, the check fails without polling.
            if (!await IsWordUpdatedIls(a => a.Word173.Exist, progress))
                return false;

            while (exitTime >= DateTime.Now)
            {
                SValueStatistics st = channel == RruOutputChannel.Channel1 ? (await Ascd.Driver.ArincWordValueStatistics()).Channel1.Word173 : (await Ascd.Driver.ArincWordValueStatistics()).Channel2.Word173;
                // Min and max are multiplied by 100 before DDM is subtracted. Example: min 0.345
                // and max 0.356 give relative errors -0.5 and 0.6.
                result = new Stats
                {
                    Ddm = Ddm,
                    Max = st.MaxValue * 100,
                    Min = st.MinValue * 100,
                    MaxRel = st.MaxValue * 100 - Ddm,
                    MinRel = st.MinValue * 100 - Ddm,
                    Diff = st.MaxValue - st.MinValue
                };
                // Keeps the signed deviation with the larger magnitude. In the example above that
                // is 0.6, which is within 0.77, so polling continues.
                result.MaxErr = Math.Abs(result.MinRel) > Math.Abs(result.MaxRel) ? result.MinRel : result.MaxRel;

                if (Math.Abs(result.MaxErr) > 0.77)
                    return false;
                await Task.Delay(100);
            }

            // True only if the last sample taken is within tolerance. If no sample was taken,
            // MaxErr is still 1 and the result is false.
            return Math.Abs(result.MaxErr) <= 0.77;
        }
    }
}
