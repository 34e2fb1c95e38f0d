/*
 * Measures, across a VOR frequency grid, the generator levels at which a receiver first loses
 * azimuth accuracy, then stable detection, then any detection, while the level is stepped down
 * from a high start. A configuration widget built in the constructor picks either the fixed short
 * grid or a range of the ARINC word 034 frequencies. It saves that choice to user settings and
 * keeps the estimated run time up to date. ScriptBody reads that choice and walks each frequency:
 * a binary search finds a start level, then three descending sweeps continue from one level
 * without resetting. Per-frequency results go into arrays indexed by each frequency's position in
 * the available-frequency list, which MakeDefautlScriptResult creates.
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
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using ElbeBex.Core;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;
using Net.Services.Mds;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Test script that configures the grid, runs the sweeps and reads receiver ARINC word 222
    /// states and azimuth through the base class drivers.
    /// </summary>
    public class OperateVorSensitivityThresholdDown : ScriptBase
    {
        #region Fields

        /// <summary>
        /// Binary-search stopping width: FindStartLevel stops once the bracket half it would search
        /// next is at most this wide.
        /// </summary>
        private const double MinDiffLvl = 1;
        /// <summary>
        /// Level the generator is set to before each frequency is tested, and the upper bound of
        /// the start-level search.
        /// </summary>
        private const double LevelStart = 1000;
        /// <summary>
        /// Subtracted from the level at which a check first fails, giving the recorded threshold
        /// (failure at 2.0 records 1.9).
        /// </summary>
        private const double LevelStep = 0.1;
        private const double LevelStop = 0.5;
        /// <summary>
        /// Reference azimuth in degrees set on the generator; CheckRruMeasureInRange measures
        /// deviation from it.
        /// </summary>
        private const double Azimuth = 90;
        /// <summary>
        /// Keys into ScriptResultsKeyValue: overall verdict, the three per-frequency threshold
        /// arrays, the per-frequency verdict array, and the range bounds.
        /// </summary>
        private const string ResultKey = "vorSensDn_r";
        private const string FDDRes = "firstDetectDn";
        private const string SDDRes = "stableDetectDn";
        private const string ADDRes = "accDetectDn";
        private const string DDRes = "DetectDn_r";
        private const string FreqFromKey = "frStartDn";
        private const string FreqToKey = "frStopDn";
        /// <summary>
        /// Raised while one combo box handler rebuilds the other box, so the selection it sets
        /// there is ignored by that box's own handler.
        /// </summary>
        private bool _isInternalChange;
        private readonly IScreen _confWidget;
        /// <summary>
        /// Fixed list of 40 frequencies used when the short range option is on.
        /// </summary>
        private List<double> _shortFreqGrid;
        private VorSensitivityThresholdDownFreqGrid _freqPrm;
        /// <summary>
        /// Defaults only; CreateConfigurationWidget replaces both with the saved user settings.
        /// </summary>
        private double _freqFrom = 108;
        private double _freqTo = 117.95;
        /// <summary>
        /// Rx subscriptions from the widget handlers, released in Dispose.
        /// </summary>
        private readonly Stack<IDisposable> _subscription = new Stack<IDisposable>();
        /// <summary>
        /// Chooses between _shortFreqGrid and the user range when ScriptBody builds its frequency
        /// list.
        /// </summary>
        private bool _isShortRangeFreq = true;

        #endregion

        #region Public Members

        /// <summary>
        /// Sets the user-facing name and description, marks the script as needing configuration,
        /// fills the short grid and builds the widget, which uses Lib from the base constructor.
        /// </summary>
        public OperateVorSensitivityThresholdDown(
            IAscdComplexService service, 
            iDeviceLibrary lib, 
            int sequenceNumber,
            IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies)
        {
            Name = "Режим 'Работа'. VOR. Чувствительность приемника. Понижение уровня";
            Description = "Определение границ ухудшения точности измерения, потери устойчивого детектирования и потери 'схватывания' азимута в рабочей сетке частот";
            IsNeedConfiguration = true;
            IsDefaults = false;

            // 10 rows of 4 frequencies each, 40 in all; the estimated time for the short grid is
            // 40 × 160 s = 6400 s.
            _shortFreqGrid = new List<double>
            {
                108,108.45,108.6,108.85,
                109,109.45,109.6,109.85,
                110,110.45,110.6,110.85,
                111,111.45,111.6,111.85,
                112,112.45,112.5,112.95,
                113,113.45,113.5,113.95,
                114.1,114.45,114.5,114.95,
                115.1,115.45,115.5,115.95,
                116.1,116.45,116.5,116.95,
                117.1,117.45,117.5,117.95
            };

            _confWidget = CreateConfigurationWidget();
        }

        /// <summary>
        /// Estimated time for the frequencies in freq that fall inside [_freqFrom, _freqTo]; with
        /// 160 s each, a range covering 5 frequencies gives 800 s.
        /// </summary>
        private TimeSpan CalculateTime(IEnumerable<double> freq, TimeSpan oneFreq)
        {
            return
                    TimeSpan.FromSeconds(oneFreq.TotalSeconds *
                                         freq.Count(__ => __ >= _freqFrom && __ <= _freqTo));
        }

        /// <summary>
        /// Estimated time for count frequencies at oneFreq each.
        /// </summary>
        private TimeSpan CalculateTime(int count, TimeSpan oneFreq)
        {
            return
                TimeSpan.FromSeconds(oneFreq.TotalSeconds * count);
        }

        /// <summary>
        /// Builds the checkbox and the two range combo boxes and wires their handlers. Each handler
        /// updates the fields, saves _freqPrm to user settings, refreshes the range keys or lists
        /// and raises TotalTimeChanged.
        /// </summary>
        private IScreen CreateConfigurationWidget()
        {
            var retVal = new ControlsGroupViewModel
            {
                DisplayName = "Сетка частот"
            };

            var userSetting = IoC.Get<IUserSettingsProvider>();

            // Falls back to a new default settings object when none was saved.
            _freqPrm = userSetting.GetAllUserSetting<VorSensitivityThresholdDownFreqGrid>() ??
                       new VorSensitivityThresholdDownFreqGrid();

            var chkShortVor = new CheckBoxViewModel
            {
                DisplayName = "Короткий диапазон частот",
                IsChecked = _freqPrm.IsShortFreqGrid,
                IsEnabled = true
            };

            // Range boxes are editable only when the short grid is off.
            var cmbFrom = new ComboBoxViewModel
            {
                DisplayName = "Начало",
                IsEnabled = !_freqPrm.IsShortFreqGrid
            };
            var cmbTo = new ComboBoxViewModel
            {
                DisplayName = "Конец",
                IsEnabled = !_freqPrm.IsShortFreqGrid
            };

            // The available frequencies from word 034 fill both combo lists and are the index base
            // for the result arrays.
            var word034 = new ArincWord034(Lib);
            var avFreq = word034.GetAvailableFreq.ToArray();
            _freqFrom = _freqPrm.FreqFrom;
            _freqTo = _freqPrm.FreqTo;
            _isShortRangeFreq = _freqPrm.IsShortFreqGrid;
            // Publishes the saved range into the results so it is visible before any run.
            ScriptResultsKeyValue[FreqFromKey] = new[]
            {
                GetStringValue(_freqFrom)
            };

            ScriptResultsKeyValue[FreqToKey] = new[]
            {
                GetStringValue(_freqTo)
            };
            // Toggling the short grid saves the flag and sets the range keys to the first and last
            // available frequency, or to the type's default when the list is empty. It then
            // recomputes the time from the short grid's 40 entries.
            _subscription.Push(chkShortVor.OnChecked.Subscribe(
                a =>
                {
                    _isShortRangeFreq = a;
                    cmbFrom.IsEnabled = !a;
                    cmbTo.IsEnabled = !a;
                    _freqPrm.IsShortFreqGrid = a;
                    userSetting.SetAllUserSetting(_freqPrm);

                    ScriptResultsKeyValue[FreqFromKey] = new[]
                    {
                        GetStringValue(avFreq.FirstOrDefault())
                    };

                    ScriptResultsKeyValue[FreqToKey] = new[]
                    {
                        GetStringValue(avFreq.LastOrDefault())
                    };

                    // 2 min 40 s per frequency is the time budget used for all estimates.
                    EstimatedTime =
                        CalculateTime(_shortFreqGrid.Count, TimeSpan.FromMinutes(2).Add(TimeSpan.FromSeconds(40)));

                    this.Buble(new TotalTimeChanged());
                }));

            // Two separate item arrays are built so each box owns its own item objects.
            var freqFromList = word034
                .GetAvailableFreq
                .Select(a => new ComboBoxItemViewModel
                {
                    DisplayName = GetStringValue(a),
                    Tag = a
                })
                .ToArray();

            var freqToList = word034
                .GetAvailableFreq
                .Select(a => new ComboBoxItemViewModel
                {
                    DisplayName = GetStringValue(a),
                    Tag = a
                })
                .ToArray();

            cmbFrom.Items.AddRange(freqFromList);
            cmbTo.Items.AddRange(freqToList);

            // Saved frequencies are matched within 0.001 because they are doubles; no match leaves
            // the box without a selection.
            cmbFrom.SelectedItem =
                freqFromList.FirstOrDefault(a => Math.Abs((double)a.Tag - _freqPrm.FreqFrom) < 0.001);
            cmbTo.SelectedItem = freqToList.FirstOrDefault(
                a => Math.Abs((double)a.Tag - _freqPrm.FreqTo) < 0.001);

            // Choosing a start frequency drags the end up to it if needed, then rebuilds the end
            // list to frequencies at or above the start.
            _subscription.Push(cmbFrom.OnSelected.Subscribe(a =>
            {
                if (_isInternalChange)
                {
                    return;
                }

                _freqFrom = (double)a.Tag;
                _freqPrm.FreqFrom = _freqFrom;
                // Keeps From ≤ To: picking From = 112 while To = 110 sets To to 112 as well.
                if (_freqTo < _freqFrom)
                {
                    _freqTo = _freqFrom;
                    _freqPrm.FreqTo = _freqTo;
                }
                userSetting.SetAllUserSetting(_freqPrm);

                // The flag must be set before the end box is cleared and reselected, or its own
                // handler could run and overwrite _freqTo with a partial state.
                _isInternalChange = true;

                cmbTo.Items.Clear();
                cmbTo.Items.AddRange(
                    avFreq.Where(__ => __ >= _freqFrom).Select(
                        __ => new ComboBoxItemViewModel { DisplayName = GetStringValue(__), Tag = __ }));
                cmbTo.SelectedItem = cmbTo.Items.FirstOrDefault(__ => Math.Abs((double)__.Tag - _freqTo) < 0.001);

                // CalculateTime counts only available frequencies inside the new range.
                EstimatedTime =
                    CalculateTime(avFreq, TimeSpan.FromMinutes(2).Add(TimeSpan.FromSeconds(40)));
                this.Buble(new TotalTimeChanged());
                _isInternalChange = false;
            }));

            // Mirror of the start handler: choosing an end frequency pulls the start down to it if
            // needed and limits the start list to frequencies at or below the end.
            _subscription.Push(cmbTo.OnSelected.Subscribe(a =>
            {
                if (_isInternalChange)
                {
                    return;
                }

                _freqTo = (double)a.Tag;
                _freqPrm.FreqTo = _freqTo;
                if (_freqFrom > _freqTo)
                {
                    _freqFrom = _freqTo;
                    _freqPrm.FreqFrom = _freqFrom;
                }
                userSetting.SetAllUserSetting(_freqPrm);
                _isInternalChange = true;

                // Rebuilt under _isInternalChange so the reselection does not re-enter the start
                // handler.
                cmbFrom.Items.Clear();
                cmbFrom.Items.AddRange(
                    avFreq.Where(__ => __ <= _freqTo).Select(
                        __ => new ComboBoxItemViewModel { DisplayName = GetStringValue(__), Tag = __ }));
                cmbFrom.SelectedItem = cmbFrom.Items.FirstOrDefault(__ => Math.Abs((double)__.Tag - _freqFrom) < 0.001);

                EstimatedTime =
                    CalculateTime(avFreq, TimeSpan.FromMinutes(2).Add(TimeSpan.FromSeconds(40)));
                this.Buble(new TotalTimeChanged());
                _isInternalChange = false;
            }));

            retVal.Items.AddRange(
                new List<IScreen>
                {
                    chkShortVor,
                    cmbFrom,
                    cmbTo
                });

            
            return retVal;
        }

        /// <summary>
        /// Recursive binary search between levelFrom and levelTo for the lowest level at which the
        /// azimuth stays within 0.8° for 5 s. It relies on accuracy holding at higher levels and
        /// failing at lower ones.
        /// </summary>
        private async Task<double> FindStartLevel(
            double levelFrom, 
            double levelTo, 
            RruOutputChannel ch, 
            ProgressCallback progress)
        {
            // First call with 0.5 and 1000 tests 500.25; success moves to [0.5, 500.25], failure
            // to [500.25, 1000].
            var level = levelFrom + (levelTo - levelFrom) / 2;

            await Gspn1AscdHelper.SetVorPower(Generator.Driver, level, progress);
            await Wait(2);

            // Accurate here, so the threshold is at or below this level: search the lower half
            // unless that half is already within MinDiffLvl.
            if (await CheckRruMeasureInRange(ch, 5, progress))
            {
                if (level - levelFrom <= MinDiffLvl)
                {
                    return level;
                }

                return await FindStartLevel(levelFrom, level, ch, progress);
            }
            else
            {
                // Restores the start level after a failed check before the next probe; the
                // returned levelTo is the last level known or assumed to be accurate.
                await Gspn1AscdHelper.SetVorPower(Generator.Driver, LevelStart, progress);
                if (levelTo - level <= MinDiffLvl)
                {
                    return levelTo;
                }

                return await FindStartLevel(level, levelTo, ch, progress);
            }
        }

        /// <summary>
        /// Divides by 1.05, about 4.8 % per step: 100 becomes 95.24, then 90.70. Starting from 0.5
        /// it drops to 0.476, which is below every sweep's 0.5 floor.
        /// </summary>
        private void DecrenentLevel(ref double level)
        {
            level = level / 1.05;
        }

        public override IScreen GetConfigureViewModel()
        {
            return _confWidget;
        }

        /// <summary>
        /// Releases every non-null widget subscription before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            _subscription.ForEach(a =>
            {
                if (a != null)
                {
                    a.Dispose();
                }
            });
            base.Dispose();
        }

        public override void WriteChanges(OutputParameters value)
        {
            // Nothing
        }

        /// <summary>
        /// Seeds every result key with Dash: one scalar each for the verdict and range, and one
        /// array slot per available frequency for the per-frequency results.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(FreqFromKey, new[] { Dash });
            ScriptResultsKeyValue.Add(FreqToKey, new[] { Dash });
            // Array length is the available frequency count, matching the indexes GetIndex returns
            // in ScriptBody.
            var faiapCount = new ArincWord034(Lib).GetAvailableFreqCount();
            var resFirstDetect = new string[faiapCount];
            var resStableDetect = new string[faiapCount];
            var resAccDetect = new string[faiapCount];
            var resDetect = new string[faiapCount];
            for (int i = 0; i < faiapCount; i++)
            {
                resFirstDetect[i] = Dash;
                resStableDetect[i] = Dash;
                resAccDetect[i] = Dash;
                resDetect[i] = Dash;
            }
            ScriptResultsKeyValue.Add(FDDRes, resFirstDetect);
            ScriptResultsKeyValue.Add(SDDRes, resStableDetect);
            ScriptResultsKeyValue.Add(ADDRes, resAccDetect);
            ScriptResultsKeyValue.Add(DDRes, resDetect);

            // Replaces the Dash range entries just added with the current range.
            ScriptResultsKeyValue[FreqFromKey] = new[]
            {
                GetStringValue(_freqFrom)
            };

            ScriptResultsKeyValue[FreqToKey] = new[]
            {
                GetStringValue(_freqTo)
            };

        }

        /// <summary>
        /// Position of value in data using a 0.001 tolerance, or -1 if none matches.
        /// </summary>
        private int GetIndex(IReadOnlyList<double> data, double value)
        {
            for (int i = 0; i < data.Count; i++)
            {
                if (Math.Abs(data[i] - value) < 0.001)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Runs the measurement and returns Error on a missing output or on cancellation, otherwise
        /// the base GetMinResult. Each frequency gets three thresholds and a pass/fail. The
        /// generator is left with RF off and commutation off.
        /// </summary>
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // The channel, source id and output selection all come from Param and are dereferenced
            // with .Value later, so all three must be set.
            if (Param.RruOutputChannel == null || Param.SourceID == null || Param.AscdOutputSelection == null)
            {
                progress("Необходим хотя бы один рабочий выход БРП");
                return ScriptResult.Error;
            }

            var sensGrid = new List<SensData>();
            var level = LevelStart;
            var word34 = new ArincWord034(Lib)
            {
                Frequence = 108,
                SourceId = Param.SourceID.Value
            };

            await SetStandbyMode(progress);
            // Prepares the generator for VOR, fixes the azimuth at 90°, routes the generator to
            // the VOR control path and turns RF on once for the whole run.
            await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.VOR, progress, PublishGeneratorData);

            await Generator.Driver.SetAzimuth(Azimuth);
            await Wait(0.5);
            await Ascd.Driver.SetGeneratorCommutation(EGeneratorCommutationEnum.ControlVOR);
            await Gspn1AscdHelper.RfOn(Generator.Driver, progress);

            // Working copies of the result arrays; they are written back to ScriptResultsKeyValue
            // only after the loop, including on cancellation.
            var fdd = ScriptResultsKeyValue[FDDRes].ToArray();
            var sdd = ScriptResultsKeyValue[SDDRes].ToArray();
            var add = ScriptResultsKeyValue[ADDRes].ToArray();
            var dd = ScriptResultsKeyValue[DDRes].ToArray();

            var avFreq = word34.GetAvailableFreq.ToArray();

            // Short grid is used as is; otherwise the available frequencies limited to [_freqFrom,
            // _freqTo].
            var freqForEnum = _isShortRangeFreq
                ? _shortFreqGrid
                : word34.GetAvailableFreq.ToArray().Where(a => a >= _freqFrom && a <= _freqTo);
            foreach (var freq in freqForEnum)
            {
                // Results are stored by position in the available list, not by position in
                // freqForEnum.
                var index = GetIndex(avFreq, freq);

                if (cancel.IsCancellationRequested)
                {
                    break;
                }
                word34.Frequence = freq;
                await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word34,
                    Param.AscdOutputSelection.Value, progress);
                var sensValue = new SensData { Freq = word34.Frequence };
                await Gspn1AscdHelper.SetFrequency(Generator.Driver, word34.Frequence, progress);
                // Each frequency starts from LevelStart, tuning word 034 and the generator to it
                // and allowing 5 s to settle before the trigger check.
                level = LevelStart;
                await Gspn1AscdHelper.SetVorPower(Generator.Driver, level, progress, PublishGeneratorData);
                await Wait(5);

                // Triggered within 1 s at the start level: search for the lowest accurate level.
                // Otherwise the level is pushed below 0.5, so the three sweeps below are skipped
                // and all thresholds stay at -1.
                if (await CheckRruTriggered(Param.RruOutputChannel.Value, 1, progress))
                {
                    var acc = await FindStartLevel(0.5, LevelStart, Param.RruOutputChannel.Value, progress);
                    level = acc;
                }
                else
                {
                    level = 0.5;
                    DecrenentLevel(ref level);
                }

                // Sweep 1: lower the level until the azimuth leaves ±0.8° within 1 s; the level
                // where that happens is kept for the next sweep.
                while (level >= 0.5)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    await Gspn1AscdHelper.SetVorPower(Generator.Driver, level, progress, PublishGeneratorData);
                    await Wait(2);

                    if (!await CheckRruMeasureInRange(Param.RruOutputChannel.Value, 1, progress))
                    {
                        // Example: accuracy fails at 2.0, so AccurateDetect is recorded as 1.9.
                        sensValue.AccurateDetect = level - LevelStep;
                        add[index] = GetStringValue(sensValue.AccurateDetect);
                        progress(
                            $"Уровень детектирования точностью 0.8 град.: {GetStringValue(sensValue.AccurateDetect)} мкВ ({GetStringValue(word34.Frequence)} МГц)");
                        break;
                    }

                    DecrenentLevel(ref level);
                }

                if (cancel.IsCancellationRequested)
                {
                    break;
                }

                // Sweep 2 continues from the level sweep 1 stopped at and looks for any
                // non-trigger state within 5 s.
                while (level >= 0.5)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    await Gspn1AscdHelper.SetVorPower(Generator.Driver, level, progress, PublishGeneratorData);
                    await Wait(1);

                    // CheckRruNotTriggered returns true at the first non-trigger word seen, so one
                    // dropout ends stable detection.
                    if (await CheckRruNotTriggered(Param.RruOutputChannel.Value, 5, progress))
                    {
                        sensValue.StableDetect = level - LevelStep;
                        sdd[index] = GetStringValue(sensValue.StableDetect);
                        progress(
                            $"Уровень стабильного детектирования: {GetStringValue(sensValue.StableDetect)} мкВ ({GetStringValue(word34.Frequence)} МГц)");
                        break;
                    }

                    DecrenentLevel(ref level);
                }

                // Pass needs both thresholds found (not the -1 sentinel), StableDetect ≤ 3 and
                // AccurateDetect ≤ 8; for example 2.5 and 7.0 pass, 3.2 and 7.0 fail.
                sensValue.Result = sensValue.StableDetect <= 3 && sensValue.AccurateDetect <= 8 &&
                                   Math.Abs(sensValue.StableDetect + 1) > 0.001 && Math.Abs(sensValue.AccurateDetect + 1) > 0.001
                    ? ScriptResult.Passed
                    : ScriptResult.Failed;
                ResultCollection.Add(sensValue.Result);
                dd[index] = ScriptResultHalper.GetDisplayName(sensValue.Result);

                if (cancel.IsCancellationRequested)
                {
                    break;
                }


                // Sweep 3 continues further down until no trigger word is seen within 1 s, giving
                // the level where detection is first lost.
                while (level >= 0.5)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    await Gspn1AscdHelper.SetVorPower(Generator.Driver, level, progress, PublishGeneratorData);
                    await Wait(1);

                    if (!await CheckRruTriggered(Param.RruOutputChannel.Value, 1, progress))
                    {
                        sensValue.FirstDetect = level - LevelStep;
                        fdd[index] = GetStringValue(sensValue.FirstDetect);
                        progress(
                            $"Уровень начала детектирования: {GetStringValue(sensValue.FirstDetect)} мкВ ({GetStringValue(word34.Frequence)} МГц)");
                        break;
                    }

                    DecrenentLevel(ref level);
                }

                // A threshold still at -1 was not reached before the 0.5 floor or cancellation;
                // the cell shows ">" and the last level reached.
                if (Math.Abs(sensValue.FirstDetect + 1) < 0.001)
                {
                    fdd[index] = $">{GetStringValue(level)}";
                }

                if (Math.Abs(sensValue.StableDetect + 1) < 0.001)
                {
                    sdd[index] = $">{GetStringValue(level)}";
                }

                if (Math.Abs(sensValue.AccurateDetect + 1) < 0.001)
                {
                    add[index] = $">{GetStringValue(level)}";
                }


                sensGrid.Add(sensValue);

                if (cancel.IsCancellationRequested)
                {
                    break;
                }
            }

            // Publishes the filled arrays, then turns RF off and disconnects the generator
            // commutation even when the loop was cancelled.
            ScriptResultsKeyValue[FDDRes] = fdd;
            ScriptResultsKeyValue[SDDRes] = sdd;
            ScriptResultsKeyValue[ADDRes] = add;
            ScriptResultsKeyValue[DDRes] = dd;
            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
            await Wait(0.5);
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Off, progress);

            // Cancellation overrides the per-frequency results with Error.
            var retVal = cancel.IsCancellationRequested ? ScriptResult.Error : GetMinResult();
            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(retVal) };
            return retVal;
        }

        #endregion

        #region Measure

        /// <summary>
        /// Polls word 222 of the chosen channel every 100 ms until period seconds pass, and returns
        /// true at the first TriggerVOR status. The do-while reads at least once even for a zero
        /// period.
        /// </summary>
        protected async Task<bool> CheckRruTriggered(RruOutputChannel channel, double period = 3,
            ProgressCallback progress = null)
        {
            // A null callback is replaced with a no-op so the progress calls below need no null
            // checks.
            progress = progress ?? ((m, d) => { });

            var outTime = DateTime.Now + TimeSpan.FromSeconds(period);
            RruState state;
            SArincWord222 word222;
            do
            {
                // If the word is not reported as present the state is unknown and the method
                // returns false at once, without waiting out the period.
                if (await IsWordUpdatedVor(a => a.Word222.Exist, progress))
                {
                    if (channel == RruOutputChannel.Channel1)
                    {
                        word222 = (await Ascd.Driver.ArincWordsVor()).Channel1.Word222;
                    }
                    else
                    {
                        word222 = (await Ascd.Driver.ArincWordsVor()).Channel2.Word222;
                    }

                    // Removal, StandBy and TestOk record the state and keep polling. Any other
                    // status value throws ArgumentOutOfRangeException.
                    switch (word222.Word.Ssm)
                    {
                        case ESsmBNREnum.Removal:
                            state = RruState.TestFail;
                            break;
                        case ESsmBNREnum.StandBy:
                            state = RruState.Standby;
                            break;
                        case ESsmBNREnum.TestOk:
                            state = RruState.TestOk;
                            break;
                        case ESsmBNREnum.TriggerVOR:
                            progress($"Состояние БРП: '{InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())}'");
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
            {
                progress($"Состояние БРП: '{InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())}'");
            }

            return state == RruState.Triggered;
        }

        /// <summary>
        /// Inverse of CheckRruTriggered: returns true as soon as any non-trigger status appears. It
        /// returns false if only TriggerVOR is seen for the whole period or if the word is missing.
        /// </summary>
        protected async Task<bool> CheckRruNotTriggered(RruOutputChannel channel, double period = 3,
            ProgressCallback progress = null)
        {
            progress = progress ?? ((m, d) => { });

            var outTime = DateTime.Now + TimeSpan.FromSeconds(period);
            RruState state;
            SArincWord222 word222;
            do
            {
                if (await IsWordUpdatedVor(a => a.Word222.Exist, progress))
                {
                    if (channel == RruOutputChannel.Channel1)
                    {
                        word222 = (await Ascd.Driver.ArincWordsVor()).Channel1.Word222;
                    }
                    else
                    {
                        word222 = (await Ascd.Driver.ArincWordsVor()).Channel2.Word222;
                    }

                    // Each non-trigger status is reported and ends the wait with true; TriggerVOR
                    // keeps polling after 100 ms.
                    switch (word222.Word.Ssm)
                    {
                        case ESsmBNREnum.Removal:
                            progress($"Состояние БРП: '{InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())}'");
                            return true;
                        case ESsmBNREnum.StandBy:
                            progress($"Состояние БРП: '{InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())}'");
                            return true;
                        case ESsmBNREnum.TestOk:
                            progress($"Состояние БРП: '{InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())}'");
                            return true;
                        case ESsmBNREnum.TriggerVOR:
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

            // Reached only when every word in the period was TriggerVOR, so the last status is
            // reported before returning false.
            if (state == RruState.Triggered)
            {
                progress($"Состояние БРП: '{InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())}'");
            }

            return state != RruState.Triggered;
        }

        /// <summary>
        /// Samples the chosen channel's azimuth until period seconds pass and returns true only if
        /// at least two valid trigger samples arrived and the worst deviation from Azimuth stayed
        /// within 0.8°. It returns false at the first evaluation over 0.8°.
        /// </summary>
        private async Task<bool> CheckRruMeasureInRange(
            RruOutputChannel channel, 
            double period = 10, 
            ProgressCallback progress = null)
        {
            var exitTime = DateTime.Now + TimeSpan.FromSeconds(period);
            var result = new Stats { Azimuth = Azimuth };
            var statistic = new List<double>();
            var poluchenoCounter = 0;
            SArincWord222 word222;
            var proebanoConunter = 0;
            while (exitTime >= DateTime.Now)
            {
                if (channel == RruOutputChannel.Channel1)
                {
                    word222 = (await Ascd.Driver.ArincWordsVor()).Channel1.Word222;
                }
                else
                {
                    word222 = (await Ascd.Driver.ArincWordsVor()).Channel2.Word222;
                }

                // Words that are invalid or not in TriggerVOR status are counted and skipped, and
                // the loop reads again immediately.
                if (word222.Validity == 0 || word222.Word.Ssm != ESsmBNREnum.TriggerVOR)
                {
                    proebanoConunter++;
                    continue;
                }

                
                var arinc = new ArincWord222(word222.Word);
                // Maps the reading to 0..360 and then to the deviation from Azimuth, also in
                // 0..360: 90.5 gives 0.5 and 89.6 gives 359.6.
                var azimuth = arinc.Azimuth >= 0 ? arinc.Azimuth : 360 + arinc.Azimuth;
                if (azimuth - Azimuth < 0)
                    azimuth = 360 + (azimuth - Azimuth);
                else
                    azimuth = azimuth - Azimuth;
                
                statistic.Add(azimuth);
                poluchenoCounter++;
                // A range needs two samples, so the first valid sample is only stored.
                if (poluchenoCounter < 2)
                {
                    continue;
                }

                var maxV = statistic.Any() ? statistic.Max() : 0;
                var minV = statistic.Any() ? statistic.Min() : 0;
                // Half the sample spread; it splits the samples into the groups used when they
                // wrap across 0°.
                var center = (maxV - minV) / 2;
                var maxL = statistic.Any(a => a >= center) ? statistic.Where(a => a >= center).Min() : maxV;
                var minR = statistic.Any(a => a <= center) ? statistic.Where(a => a <= center).Max() : minV;

                // All deviations on one side of 180: below it they are positive errors as is (0.3
                // and 0.5), above it they are negative errors after subtracting 360 (359.6 becomes
                // -0.4).
                if (maxV <= 180 || minV >= 180)
                {
                    if (maxV <= 180)
                    {
                        result.Max = maxV;
                        result.Min = minV;
                        result.MaxRel = maxV;
                        result.MinRel = minV;
                    }

                    if (minV >= 180)
                    {
                        result.Max = maxV;
                        result.Min = minV;
                        result.MaxRel = maxV - 360;
                        result.MinRel = minV - 360;
                    }
                }
                else if (maxV - minV <= 180)
                {
                    result.Max = maxV;
                    result.Min = minV;

                    if (center <= 180)
                    {
                        result.MaxRel = maxV;
                        result.MinRel = minV;
                    }
                    else
                    {
                        result.MaxRel = maxV - 360;
                        result.MinRel = minV - 360;
                    }
                }
                // Этот лютый костыль чтобы считать корректно разнос измерений
                else
                {
                    // Samples 0.5 and 359.6: center is 179.55, maxL is 359.6 and minR is 0.5, so
                    // MaxRel is 0.5 and MinRel is -0.4.
                    result.Max = minR;
                    result.Min = maxL;
                    result.MaxRel = minR;
                    result.MinRel = maxL - 360;
                }

                // Max and Min are turned back into absolute azimuths in -180..180 by adding
                // Azimuth: deviations 0.5 and 359.6 become 90.5 and 89.6.
                result.Max = result.Max + Azimuth < 360
                    ? result.Max + Azimuth
                    : result.Max + Azimuth - 360;

                result.Max = result.Max > 180 ? result.Max - 360 : result.Max;

                result.Min = result.Min + Azimuth < 360
                    ? result.Min + Azimuth
                    : result.Min + Azimuth - 360;

                result.Min = result.Min > 180 ? result.Min - 360 : result.Min;
                result.Diff = result.MaxRel - result.MinRel;

                // The relative bound with the larger magnitude becomes the error; only this value
                // decides the return.
                result.MaxErr = Math.Abs(result.MinRel) > Math.Abs(result.MaxRel)
                    ? result.MinRel
                    : result.MaxRel;
                

                // Any evaluated window beyond 0.8° ends the check early with false, even if later
                // samples would be accurate.
                if (Math.Abs(result.MaxErr) > 0.8)
                {
                    return false;
                }
            }

            // False when fewer than two valid samples arrived in the period.
            return poluchenoCounter >= 2 && Math.Abs(result.MaxErr) <= 0.8;
        }

        #endregion

        /// <summary>
        /// Per-frequency thresholds, where -1 marks a threshold that was not found, plus that
        /// frequency's verdict.
        /// </summary>
        private class SensData
        {
            public double Freq;
            public double FirstDetect = -1;
            public double StableDetect = -1;
            public double AccurateDetect = -1;
            public ScriptResult Result = ScriptResult.Unknown;
        }

        /// <summary>
        /// Working range of one CheckRruMeasureInRange call: absolute Min/Max, relative
        /// MinRel/MaxRel in degrees from Azimuth, their spread and the signed worst error.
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
    }
}
