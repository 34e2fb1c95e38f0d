/*
 * Measures, for each chosen VOR frequency, three rising generator levels: where the receiver's
 * word 222 on the selected output channel first reports SSM Normal, where it stays Normal, and
 * where its azimuth stays within 0.8 degrees of the generator's 90 degrees. A configuration widget
 * built once in the constructor lets the user choose either a fixed short list of frequencies or a
 * From/To range taken from the word 034 available frequencies. Every change is saved through the
 * user settings provider, and EstimatedTime is updated and announced. ScriptBody prepares the
 * generator and commutation, finds a start level per frequency, then climbs in 5% steps through
 * three loops that call CheckRruTriggered, CheckRruNotTriggered and CheckRruMeasureInRange in that
 * order. Per-frequency strings go into arrays pre-filled with dashes by MakeDefautlScriptResult,
 * indexed by the frequency's position in the available list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using ElbeBex.Core;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
    /// <summary>
    /// State is shared between the configuration handlers and ScriptBody: the range and grid choice
    /// set in the widget decide which frequencies the next run covers.
    /// </summary>
    public class OperateVorSensitivityThresholdUp : ScriptBase
    {
        #region Fields
        /// <summary>
        /// Built once in the constructor and handed out unchanged by GetConfigureViewModel, so its
        /// subscriptions live as long as the script.
        /// </summary>
        private readonly IScreen _confWidget;

        private const double MinDiffLvl = 1;

        /// <summary>
        /// Lowest level, in microvolts as passed to SetPowerInuV. The search restarts from here
        /// when the receiver already detects at LevelStop.
        /// </summary>
        private const double LevelStart = 0.5;

        /// <summary>
        /// Upper bound for every level loop: a loop ends once the level, raised 5% per step,
        /// exceeds this value.
        /// </summary>
        private const double LevelStop = 1000;

        /// <summary>
        /// Generator azimuth in degrees. Measured azimuths are shifted by it, so a receiver that
        /// matches exactly gives an error of zero.
        /// </summary>
        private const double Azimuth = 90;

        /// <summary>
        /// Keys for published results. The four per-frequency keys hold one string per available
        /// frequency; the others hold a single string.
        /// </summary>
        private const string ResultKey = "vorSensUp_r";

        private const string FDURes = "firstDetectUp";

        private const string SDURes = "stableDetectUp";

        private const string ADURes = "accDetectUp";

        private const string DURes = "DetectUp_r";

        private const string FreqFromKey = "frStartUp";

        private const string FreqToKey = "frStopUp";

        /// <summary>
        /// Set while one combo box rebuilds the other's items, so the selection events this raises
        /// return early instead of re-running the handlers.
        /// </summary>
        private bool _isInternalChange;

        /// <summary>
        /// Fixed list of 40 frequencies used when the short range option is on. Its count drives
        /// the time estimate: 40 × 160 s = 6400 s.
        /// </summary>
        private List<double> _shortFreqGrid;

        /// <summary>
        /// Persisted grid settings: loaded when the widget is built and saved back after every
        /// checkbox or combo change.
        /// </summary>
        private VorSensitivityThresholdUpFreqGrid _freqPrm;

        /// <summary>
        /// Defaults only; CreateConfigurationWidget replaces both bounds with the stored settings.
        /// </summary>
        private double _freqFrom = 108;

        private double _freqTo = 117.95;

        /// <summary>
        /// Holds every UI subscription made by CreateConfigurationWidget so Dispose can release
        /// them.
        /// </summary>
        private readonly Stack<IDisposable> _subscription = new Stack<IDisposable>();

        private bool _isShortRangeFreq = true;

        #endregion

        #region Constructor

        public OperateVorSensitivityThresholdUp(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, true, false)
        {
            Name = "Режим 'Работа'. VOR. Чувствительность приемника. Повышение уровня";

            Description = "Определение границ 'схватывания', устойчивого детектирования и начала измерения азимута с заданной точностью в рабочей сетке частот";

            IsNeedConfiguration = true;

            _shortFreqGrid = new List<double> { 108, 108.45, 108.60, 108.85, 109.0, 109.45, 109.60, 109.85, 110.0, 110.45, 110.60, 110.85, 111.0, 111.45, 111.60, 111.85, 112.00, 112.45, 112.50, 112.95, 113.00, 113.45, 113.50, 113.95, 114.10, 114.45, 114.50, 114.95, 115.10, 115.45, 115.50, 115.95, 116.10, 116.45, 116.50, 116.95, 117.10, 117.45, 117.50, 117.95 };

            // Built after _shortFreqGrid is assigned because the checkbox handler reads its count.
            _confWidget = CreateConfigurationWidget();
        }
        #endregion

        #region Public/Private Methods
        /// <summary>
        /// Counts the given frequencies lying inside the current inclusive From..To range and
        /// multiplies by the per-frequency time. For example, three frequencies in range at 160 s
        /// each give 480 s.
        /// </summary>
        private TimeSpan CalculateTime(IEnumerable<double> freq, TimeSpan oneFreq)
        {
            return TimeSpan.FromSeconds(oneFreq.TotalSeconds * (freq.Count(a => a >= _freqFrom && a <= _freqTo)));
        }

        private TimeSpan CalculateTime(int count, TimeSpan oneFreq)
        {
            return TimeSpan.FromSeconds(oneFreq.TotalSeconds * count);
        }

        /// <summary>
        /// Loads the stored settings, or a new default object when none exist, and builds a
        /// checkbox plus From and To combo boxes; the combos are disabled while the short grid is
        /// selected. The handlers keep From ≤ To by narrowing the opposite combo's list after each
        /// pick, save the settings, and recompute EstimatedTime.
        /// </summary>
        private IScreen CreateConfigurationWidget()
        {
            var confWidget = new ControlsGroupViewModel { DisplayName = "Сетка частот" };

            var provider = IoC.Get<IUserSettingsProvider>();

            _freqPrm = provider.GetAllUserSetting<VorSensitivityThresholdUpFreqGrid>() ?? new VorSensitivityThresholdUpFreqGrid();

            var cmbFrom = new ComboBoxViewModel { DisplayName = "Начало", IsEnabled = !_freqPrm.IsShortFreqGrid };

            var cmbTo = new ComboBoxViewModel { DisplayName = "Конец", IsEnabled = !_freqPrm.IsShortFreqGrid };

            var chbShortRangeFreq = new CheckBoxViewModel { DisplayName = "Короткий диапазон частот", IsChecked = _freqPrm.IsShortFreqGrid, IsEnabled = true };

            // avFreq is a snapshot of the available frequencies captured by the handlers below, so
            // it is fixed for the widget's lifetime.
            var word034 = new ArincWord034(Lib);

            var avFreq = word034.GetAvailableFreq.ToArray();

            _freqFrom = _freqPrm.FreqFrom;

            _freqTo = _freqPrm.FreqTo;

            _isShortRangeFreq = _freqPrm.IsShortFreqGrid;

            // Seeds the displayed range from the stored settings so it is visible before any run.
            ScriptResultsKeyValue[FreqFromKey] = new[] { GetStringValue(_freqFrom, 2) };

            ScriptResultsKeyValue[FreqToKey] = new[] { GetStringValue(_freqTo, 2) };

            // Toggling the short grid enables or disables the range combos, saves the flag, shows
            // the first and last available frequency as the range (0 when the list is empty), and
            // sets the estimate to the short grid count times 2 min 40 s.
            _subscription.Push(chbShortRangeFreq.OnChecked.Subscribe(a =>
            {
                _isShortRangeFreq = a;

                cmbFrom.IsEnabled = !a;

                cmbTo.IsEnabled = !a;

                _freqPrm.IsShortFreqGrid = a;

                provider.SetAllUserSetting(_freqPrm);

                ScriptResultsKeyValue[FreqFromKey] = new[] { GetStringValue(avFreq.FirstOrDefault(), 2) };

                ScriptResultsKeyValue[FreqToKey] = new[] { GetStringValue(avFreq.LastOrDefault(), 2) };

                EstimatedTime = CalculateTime(_shortFreqGrid.Count, TimeSpan.FromMinutes(2.0).Add(TimeSpan.FromSeconds(40.0)));

                // TotalTimeChanged is bubbled after each estimate change so the host can refresh
                // the total duration.
                this.Buble(new TotalTimeChanged());
            }));

            // Two separate item arrays are built so each combo box owns its own item objects.
            var itemFrom = word034.GetAvailableFreq.Select(a => new ComboBoxItemViewModel { DisplayName = GetStringValue(a, 2), Tag = a }).ToArray();

            var itemTo = word034.GetAvailableFreq.Select(a => new ComboBoxItemViewModel { DisplayName = GetStringValue(a, 2), Tag = a }).ToArray();

            cmbFrom.Items.AddRange(itemFrom);

            cmbTo.Items.AddRange(itemTo);


            // Stored doubles are matched with a 0.001 tolerance rather than by equality; with no
            // match the selection stays null.
            cmbFrom.SelectedItem = itemFrom.FirstOrDefault(a => Math.Abs((double)a.Tag - _freqPrm.FreqFrom)  < 0.001);

            cmbTo.SelectedItem = itemTo.FirstOrDefault(a => Math.Abs((double)a.Tag - _freqPrm.FreqTo) < 0.001);

            // When From rises above To, To is dragged up to it. For example, picking From 110 with
            // To at 109 sets To to 110. The To list is then rebuilt to hold only frequencies at or
            // above From.
            _subscription.Push(cmbFrom.OnSelected.Subscribe(a =>
            {
                if(_isInternalChange) { return; }

                _freqFrom = (double)a.Tag;

                if (_freqTo < _freqFrom)
                {
                    _freqTo = _freqFrom;

                    _freqPrm.FreqTo = _freqTo;
                }

                _freqPrm.FreqFrom = _freqFrom;

                provider.SetAllUserSetting(_freqPrm);


                // The flag stays set while the To items are replaced and reselected, because that
                // selection would otherwise re-enter the To handler and overwrite the values just
                // saved.
                _isInternalChange = true;

                cmbTo.Items.Clear();

                cmbTo.Items.AddRange(avFreq.Where(__ => __ >= _freqFrom).Select(__ => new ComboBoxItemViewModel { DisplayName = GetStringValue(__, 2), Tag = __ }));

                cmbTo.SelectedItem = cmbTo.Items.FirstOrDefault(__ => Math.Abs((double)__.Tag - _freqTo) < 0.001);


                // Counts the available frequencies inside the new range at 160 s each.
                EstimatedTime = CalculateTime(avFreq, TimeSpan.FromMinutes(2.0).Add(TimeSpan.FromSeconds(40.0)));

                this.Buble(new TotalTimeChanged());

                _isInternalChange = false;
            }));

            // Mirror of the From handler: a To below From pulls From down, and the From list is
            // limited to frequencies at or below To.
            _subscription.Push(cmbTo.OnSelected.Subscribe(a =>
            {
                if (_isInternalChange) { return; }

                _freqTo = (double)a.Tag;

                if (_freqFrom > _freqTo)
                {
                    _freqFrom = _freqTo;

                    _freqPrm.FreqFrom = _freqFrom;
                }

                _freqPrm.FreqTo = _freqTo;

                provider.SetAllUserSetting(_freqPrm);


                _isInternalChange = true;

                cmbFrom.Items.Clear();

                cmbFrom.Items.AddRange(avFreq.Where(__ => __ <= _freqTo).Select(__ => new ComboBoxItemViewModel { DisplayName = GetStringValue(__, 2), Tag = __ }));

                cmbFrom.SelectedItem = cmbFrom.Items.FirstOrDefault(__ => Math.Abs((double)__.Tag - _freqFrom) < 0.001);


                EstimatedTime = CalculateTime(avFreq, TimeSpan.FromMinutes(2.0).Add(TimeSpan.FromSeconds(40.0)));

                this.Buble(new TotalTimeChanged());


                _isInternalChange = false;
            }));

            // The order added here is the order the controls appear in the group.
            confWidget.Items.AddRange(new List<IScreen>
            {
                chbShortRangeFreq,
                cmbFrom,
                cmbTo
            });

            return confWidget;
        }

        public override IScreen GetConfigureViewModel()
        {
            return _confWidget;
        }

        public override void Dispose()
        {
            // Releases every stored subscription before the base cleanup; null entries are
            // skipped.
            _subscription.ForEach(a=> a?.Dispose());

            base.Dispose();
        }

        /// <summary>
        /// This script writes no output parameters.
        /// </summary>
        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// Per-frequency measurement. -1 marks a level that was never reached, and ScriptBody
        /// checks that with a 0.001 tolerance.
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
        /// Spread of measured azimuths for one window. Min/Max are absolute values mapped to
        /// -180..180; MinRel/MaxRel are errors relative to Azimuth; MaxErr is whichever of those
        /// has the larger magnitude.
        /// </summary>
        private class Stats
        {
            public double Azimuth;

            public double Min;

            public double Max;

            public double MinRel;

            public double MaxRel;

            public double Diff;

            public double MaxErr;

            public ScriptResult Result;
        }

        /// <summary>
        /// Creates one dash per available frequency under each per-frequency key, so the arrays
        /// line up with the indices that GetIndex returns in ScriptBody. The range keys are then
        /// overwritten with the current bounds.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });

            ScriptResultsKeyValue.Add(FreqFromKey, new[] { Dash });

            ScriptResultsKeyValue.Add(FreqToKey, new[] { Dash });

            var freqCount = new ArincWord034(Lib).GetAvailableFreqCount();

            var firstDetectUp = new string[freqCount];

            var stafleDetect = new string[freqCount];

            var accDetect = new string[freqCount];

            var dtct = new string[freqCount];

            for (var i = 0; i < freqCount; i++)
            {
                firstDetectUp[i] = Dash;

                stafleDetect[i] = Dash;

                accDetect[i] = Dash;

                dtct[i] = Dash;
            }

            ScriptResultsKeyValue.Add(FDURes, firstDetectUp);

            ScriptResultsKeyValue.Add(SDURes, stafleDetect);

            ScriptResultsKeyValue.Add(ADURes, accDetect);

            ScriptResultsKeyValue.Add(DURes, dtct);

            ScriptResultsKeyValue[FreqFromKey] = new[] { GetStringValue(_freqFrom, 2) };

            ScriptResultsKeyValue[FreqToKey] = new[] { GetStringValue(_freqTo, 2) };
        }

        /// <summary>
        /// Linear search with a 0.001 tolerance so computed or stored doubles still match. Returns
        /// -1 when the value is not in the list.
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
            // All three output settings are needed; if any is missing the run stops with Error
            // before the generator is touched.
            if (Param.RruOutputChannel == null || Param.SourceID == null || Param.AscdOutputSelection == null)
            {
                progress("Необходим хотя бы один рабочий выход БРП", null);

                return ScriptResult.Error;
            }

            var sensGrid = new List<SensData>();

            var word34 = new ArincWord034(Lib)
            {
                Frequence = 108,

                SourceId = Param.SourceID.Value
            };

            // The generator is set to standby, given defaults, azimuth and commutation, and only
            // then switched on, so the receiver first sees a fully configured VOR signal.
            await SetStandbyMode(progress);

            await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Vor, progress, PublishGeneratorData);

            await Generator.Driver.SetAzimuth(Azimuth);

            await Wait(LevelStart);

            await Ascd.Driver.SetGeneratorCommutation(EGeneratorCommutationEnum.gcVor);

            await Gspn1AscdHelper.RfOn(Generator.Driver, progress);

            // Working copies of the result arrays. They are written back after the loop, so
            // results gathered before a cancel are still published.
            var fdu = ScriptResultsKeyValue[FDURes].ToArray();

            var sdu = ScriptResultsKeyValue[SDURes].ToArray();

            var adu = ScriptResultsKeyValue[ADURes].ToArray();

            var du = ScriptResultsKeyValue[DURes].ToArray();

            var avFreq = word34.GetAvailableFreq.ToArray();


            IEnumerable<double> freqGrid;

            // The short grid is used as is; otherwise the available frequencies are filtered to
            // the inclusive From..To range.
            if (_freqPrm.IsShortFreqGrid)
            {
                freqGrid = _shortFreqGrid;
            }
            else
            {
                freqGrid = word34.GetAvailableFreq.ToArray().Where(a => a >= _freqFrom && a <= _freqTo);
            }

            foreach (var freq in freqGrid)
            {
                // Position in the available list, so each result lands in the slot created by
                // MakeDefautlScriptResult.
                var index = GetIndex(avFreq, freq);

                if (cancel.IsCancellationRequested) break;

                word34.Frequence = freq;

                // Word 034 with the new frequency is sent cyclically to the selected output before
                // the generator is retuned.
                await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word34, Param.AscdOutputSelection.Value, progress);

                var sensValue = new SensData { Freq = word34.Frequence };

                await Gspn1AscdHelper.SetFrequency(Generator.Driver, word34.Frequence, progress);

                // Starts at LevelStop. If the receiver already detects there, the generator is
                // dropped to LevelStart with an RF off/on cycle. If it then does not detect within
                // 1 s, FindStartLevel bisects for a start point. If the receiver does not detect
                // at 1000, the level becomes 1050: all three loops are skipped and the frequency
                // fails with ">1050" entries.
                double level = LevelStop;

                await Gspn1AscdHelper.SetVorPower(Generator.Driver, level, progress, PublishGeneratorData);

                await Wait(5);

                if (await CheckRruTriggered(Param.RruOutputChannel.Value, 3, progress))
                {
                    level = LevelStart;

                    await Generator.Driver.SetPowerInuV(LevelStart);

                    await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);

                    await Wait(5);

                    await Gspn1AscdHelper.SetVorPower(Generator.Driver, LevelStart, progress, PublishGeneratorData);

                    await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);

                    if (!await CheckRruTriggered(Param.RruOutputChannel.Value, 1, progress))
                    {
                        level = await FindStartLevel(LevelStart, LevelStop, Param.RruOutputChannel.Value, progress);
                    }
                }
                else
                {
                    IncrenentLevel(ref level);
                }

                // Raises the level in 5% steps until a Normal SSM appears within 1 s, for example
                // 0.5, 0.525, 0.55125 and so on.
                while (level <= LevelStop)
                {
                    if (cancel.IsCancellationRequested) break;

                    await Gspn1AscdHelper.SetVorPower(Generator.Driver, level, progress, PublishGeneratorData);

                    await Wait(1);

                    if (await CheckRruTriggered(Param.RruOutputChannel.Value, 1, progress))
                    {
                        sensValue.FirstDetectUp = level;


                        fdu[index] = GetStringValue(level, 2);

                        progress(string.Format("Уровень начала детектирования: {0} мкВ ({1} МГц)", GetStringValue(level, 2), GetStringValue(word34.Frequence, 2)), null);

                        break;
                    }

                    IncrenentLevel(ref level);
                }

                if (cancel.IsCancellationRequested) break;


                // Continues from the first-detection level without stepping, so the stable level
                // can equal it. The step counts as stable only when every sample in 5 s is Normal.
                while (level <= LevelStop)
                {
                    if (cancel.IsCancellationRequested) break;

                    await Gspn1AscdHelper.SetVorPower(Generator.Driver, level, progress, PublishGeneratorData);

                    await Wait(1);

                    if (!await CheckRruNotTriggered(Param.RruOutputChannel.Value, 5, progress))
                    {
                        sensValue.StableDetectUp = level;

                        sdu[index] = GetStringValue(level, 2);

                        progress(string.Format("Уровень стабильного детектирования: {0} мкВ ({1} МГц)", GetStringValue(level, 2), GetStringValue(word34.Frequence, 2)), null);

                        break;
                    }

                    IncrenentLevel(ref level);
                }

                if (cancel.IsCancellationRequested) break;


                // Continues climbing until the azimuth error stays within 0.8 degrees over 5 s,
                // after a 1.5 s settle at each level.
                while (level <= LevelStop)
                {
                    if (cancel.IsCancellationRequested) break;

                    await Gspn1AscdHelper.SetVorPower(Generator.Driver, level, progress, PublishGeneratorData);

                    await Wait(1.5);

                    if (await CheckRruMeasureInRange(Param.RruOutputChannel.Value, 5, progress))
                    {
                        sensValue.AccurateDetectUp = level;


                        adu[index] = GetStringValue(level, 2);

                        progress(string.Format("Уровень детектирования точностью 0.8 град.: {0} мкВ ({1} МГц)", GetStringValue(level, 2), GetStringValue(word34.Frequence, 2)), null);

                        break;
                    }

                    IncrenentLevel(ref level);
                }

                // Pass needs a stable level ≤ 3 and an accurate level ≤ 8, and both must have been
                // found, since a missing value of -1 would otherwise pass the ≤ checks. For
                // example, 2.9 and 7.5 pass; a stable level of 3.2 fails.
                sensValue.Result = sensValue.StableDetectUp <= 3 && sensValue.AccurateDetectUp <= 8 && Math.Abs(sensValue.StableDetectUp + 1) > 0.001 && Math.Abs(sensValue.AccurateDetectUp + 1) > 0.001 ? ScriptResult.Passed : ScriptResult.Failed;


                // A level never reached is shown as ">" followed by the level the search ended at.
                if (Math.Abs(sensValue.FirstDetectUp + 1) < 0.001)
                {
                    fdu[index] = string.Format(">{0}", GetStringValue(level, 2));
                }

                if (Math.Abs(sensValue.StableDetectUp + 1) < 0.001)
                {
                    sdu[index] = string.Format(">{0}", GetStringValue(level, 2));
                }

                if (Math.Abs(sensValue.AccurateDetectUp + 1) < 0.001)
                {
                    adu[index] = string.Format(">{0}", GetStringValue(level, 2));
                }

                // Each frequency's result is collected; unless cancelled, the overall result comes
                // from GetMinResult.
                ResultCollection.Add(sensValue.Result);

                du[index] = ScriptResultHalper.GetDisplayName(sensValue.Result);

                sensGrid.Add(sensValue);


                if (cancel.IsCancellationRequested) break;
            }

            ScriptResultsKeyValue[FDURes] = fdu;

            ScriptResultsKeyValue[SDURes] = sdu;

            ScriptResultsKeyValue[ADURes] = adu;

            ScriptResultsKeyValue[DURes] = du;


            // RF is turned off and commutation removed even after a cancel, because the loop only
            // breaks and never returns early.
            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);

            await Wait(0.5);

            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.gcOff, progress);

            // A cancelled run is reported as Error regardless of the per-frequency results.
            var res = cancel.IsCancellationRequested ? ScriptResult.Error : GetMinResult();

            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(res) };

            return res;
        }

        /// <summary>
        /// Geometric 5% step. Going from 0.5 to past 1000 takes about 156 steps, since
        /// ln(2000)/ln(1.05) ≈ 155.8.
        /// </summary>
        private void IncrenentLevel(ref double level)
        {
            level = level * 1.05;
        }

        /// <summary>
        /// Bisects the level range by testing the midpoint for 2 s. On detection, the generator is
        /// reset through LevelStart and an RF off/on cycle before the lower half is searched;
        /// otherwise the upper half is searched. It stops once the remaining half is within 1
        /// microvolt. For example, 0.5..1000 tests 500.25 first and then 750.125 if nothing is
        /// detected.
        /// </summary>
        private async Task<double> FindStartLevel(double levelFrom, double levelTo, RruOutputChannel ch, ProgressCallback progress)
        {
            var level = levelFrom + (levelTo - levelFrom) / 2.0;

            await Gspn1AscdHelper.SetVorPower(Generator.Driver, level, progress);

            await Wait(2);

            if (await CheckRruTriggered(ch, 2, progress))
            {
                await Generator.Driver.SetPowerInuV(LevelStart);

                await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);

                await Wait(5);

                await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);

                // When detection occurs and the lower half is already within 1, the lower bound is
                // returned as the start level.
                if (level - levelFrom <= 1)
                {
                    return levelFrom;
                }

                return await FindStartLevel(levelFrom, level, ch, progress);
            }
            
            if (levelTo - level <= 1)
            {
                return level;
            }

            return await FindStartLevel(level, levelTo, ch, progress);
        }

        #endregion
        #region Methods
        /// <summary>
        /// Polls word 222 of the chosen channel for up to period seconds, 100 ms apart, and returns
        /// true as soon as the SSM is Normal. It returns false at once when IsWordUpdatedVor
        /// reports no update; TestFail, Standby and NO keep polling; any other SSM throws. A full
        /// window without a Normal word ends in false.
        /// </summary>
        protected async Task<bool> CheckRruTriggered(RruOutputChannel channel, double period = 3, ProgressCallback progress = null)
        {
            progress = progress ?? ((m, d) => { });

            var outTime = DateTime.Now + TimeSpan.FromSeconds(period);

            RruState state;

            SArincWord222 word222;
            do
            {
                if (await IsWordUpdatedVor(a => a.Word222.Exist, progress))
                {
                    // Chooses word 222 from channel 1 or channel 2 according to the output
                    // channel.
                    word222 = channel == RruOutputChannel.Channel1 ? (await Ascd.Driver.ArincWordsVor()).Channel1.Word222 : (await Ascd.Driver.ArincWordsVor()).Channel2.Word222;

                    switch (word222.Word.Ssm)
                    {
                        case ESsmBNREnum.Ssm00_FT_TestFail:
                            state = RruState.TestFail;
                            break;

                        case ESsmBNREnum.Ssm01_NCD_Standby:
                            state = RruState.Standby;
                            break;

                        case ESsmBNREnum.Ssm10_NO:
                            state = RruState.TestOk;
                            break;

                        case ESsmBNREnum.Ssm11_Normal:
                            progress(string.Format("Состояние БРП: '{0}'", InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())), null);
                            return true;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    await Task.Delay(100);
                }
                else
                {
                    progress("Состояние БРП: Неизвестно", null);
                    return false;
                }
            } while (DateTime.Now <= outTime);

            if (state == RruState.Triggered)
            {
                progress(string.Format("Состояние БРП: '{0}'", InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())), null);
            }

            return state == RruState.Triggered;
        }

        /// <summary>
        /// Returns true as soon as any sample is not Normal, or when no update is reported. It
        /// returns false only when every sample across the window is Normal, which the
        /// stable-detection loop treats as stable.
        /// </summary>
        protected async Task<bool> CheckRruNotTriggered(RruOutputChannel channel, double period = 3, ProgressCallback progress = null)
        {
            progress = progress ?? ((m, d) => { });

            var outTime = DateTime.Now + TimeSpan.FromSeconds(period);

            RruState state;

            SArincWord222 word222;

            do
            {
                if (await IsWordUpdatedVor(a => a.Word222.Exist, progress))
                {
                    word222 = channel == RruOutputChannel.Channel1 ? (await Ascd.Driver.ArincWordsVor()).Channel1.Word222 : (await Ascd.Driver.ArincWordsVor()).Channel2.Word222;

                    switch (word222.Word.Ssm)
                    {
                        case ESsmBNREnum.Ssm00_FT_TestFail:
                            progress(string.Format("Состояние БРП: '{0}'", InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())), null);
                            return true;

                        case ESsmBNREnum.Ssm01_NCD_Standby:
                            progress(string.Format("Состояние БРП: '{0}'", InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())), null);
                            return true;

                        case ESsmBNREnum.Ssm10_NO:
                            progress(string.Format("Состояние БРП: '{0}'", InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())), null);
                            return true;

                        case ESsmBNREnum.Ssm11_Normal:
                            state = RruState.Triggered;
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    await Task.Delay(100);
                }
                else
                {
                    progress("Состояние БРП: Неизвестно", null);
                    return true;
                }
            } while (DateTime.Now <= outTime);

            if (state == RruState.Triggered)
            {
                progress(string.Format("Состояние БРП: '{0}'", InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())), null);
            }

            return !(state == RruState.Triggered);
        }

        /// <summary>
        /// Over period seconds, reads word 222 and skips samples that are invalid or not Normal.
        /// Each azimuth is converted to 0..360 and shifted by Azimuth, giving an error modulo 360:
        /// a reading of 90.5 gives 0.5, and 89.6 gives 359.6. From two accepted samples on, it
        /// computes the spread and returns false at once when the larger-magnitude error exceeds
        /// 0.8.
        /// </summary>
        private async Task<bool> CheckRruMeasureInRange(RruOutputChannel channel, double period = 10, ProgressCallback progress = null)
        {
            var exitTime = DateTime.Now + TimeSpan.FromSeconds(period);

            var result = new Stats { Azimuth = Azimuth };

            var statistic = new List<double>();

            var poluchenoCounter = 0;

            var proebanoConunter = 0;

            while (exitTime >= DateTime.Now)
            {
                var word222 = channel == RruOutputChannel.Channel1 ? (await Ascd.Driver.ArincWordsVor()).Channel1.Word222 : (await Ascd.Driver.ArincWordsVor()).Channel2.Word222;

                if (word222.Validity == 0 || word222.Word.Ssm != ESsmBNREnum.Ssm11_Normal)
                {
                    proebanoConunter++;

                    continue;
                }

                var w = new ArincWord222(word222.Word);

                var center = w.Azimuth >= 0.0 ? w.Azimuth : 360.0 + w.Azimuth;

                if (center - Azimuth < 0)
                {
                    center = 360 + (center - Azimuth);
                }
                else
                {
                    center = center - Azimuth;
                }

                statistic.Add(center);

                poluchenoCounter++;

                // At least two accepted samples are needed before a spread is computed.
                if (poluchenoCounter < 2) continue;

                var max = statistic.Any() ? statistic.Max() : 0.0;

                var min = statistic.Any() ? statistic.Min() : 0.0;

                center = (max - min)/2;


                var n_max = statistic.Any(a => a >= center) ? statistic.Where(a => a >= center).Min() : max;

                var n_min = statistic.Any(a => a <= center) ? statistic.Where(a => a <= center).Max() : min;

                // If all errors are at or below 180 they are used directly; if all are at or above
                // 180, 360 is subtracted, so 359.6 becomes -0.4.
                if (max <= 180.0 || min >= 180.0)
                {
                    if (max <= 180.0)
                    {
                        result.Max = max;

                        result.Min = min;

                        result.MaxRel = max;

                        result.MinRel = min;
                    }

                    if (min >= 180.0)
                    {
                        result.Max = max;

                        result.Min = min;

                        result.MaxRel = max - 360.0;

                        result.MinRel = min - 360.0;
                    }
                }
                else if ((max - min) <= 180.0)
                {
                    result.Max = max;

                    result.Min = min;

                    if (center <= 180.0)
                    {
                        result.MaxRel = max;

                        result.MinRel = min;
                    }
                    else
                    {
                        result.MaxRel = max - 360.0;

                        result.MinRel = min - 360.0;
                    }
                }
                else
                {
                    result.Max = n_min;

                    result.Min = n_max;

                    result.MaxRel = n_min;

                    result.MinRel = n_max - 360.0;
                }

                // Adds Azimuth back and maps the result to -180..180, so an error of 0.5 becomes
                // an absolute 90.5.
                result.Max = result.Max + Azimuth < 360.0 ? result.Max + Azimuth : result.Max + Azimuth - 360.0;

                result.Max = (result.Max) > 180.0 ? (result.Max) - 360.0 : (result.Max);

                result.Min = result.Min + Azimuth < 360.0 ? result.Min + Azimuth : result.Min + Azimuth - 360.0;

                result.Min = (result.Min) > 180.0 ? (result.Min) - 360.0 : (result.Min);

                result.Diff = result.MaxRel - result.MinRel;

                // Keeps the signed error with the larger magnitude: for MinRel -0.4 and MaxRel 0.5
                // it is 0.5.
                result.MaxErr = Math.Abs(result.MinRel) > Math.Abs(result.MaxRel) ? result.MinRel : result.MaxRel;

                if (Math.Abs(result.MaxErr) > 0.8)
                {
                    return false;
                }

            }

            // True only if at least two accepted samples arrived and the last computed spread
            // stayed within 0.8 degrees.
            return poluchenoCounter >= 2 && Math.Abs(result.MaxErr) <= 0.8;
        }
        #endregion
    }
}
