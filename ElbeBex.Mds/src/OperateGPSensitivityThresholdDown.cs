/*
 * Runs a receiver sensitivity sweep over a frequency grid. For each chosen frequency it sends the
 * frequency word, tunes the generator and lowers the signal level in steps to find three
 * thresholds, which it stores per frequency in the script result table with a Passed or Failed
 * result. CreateConfigurationWidget is called from the constructor and builds the range selection
 * controls. Their handlers keep _freqFrom, _freqTo, _isFullRangeFreq, the persisted user settings,
 * the displayed range keys and EstimatedTime in step. ScriptBody then reads that shared state to
 * pick its frequencies and refills the per-frequency arrays that MakeDefautlScriptResult first
 * fills with dashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net;
using Net.Services.ASCD;
using Net.Services.Gspn1;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using ElbeBex.Core;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;


namespace ElbeBex.Mds
{
    public class OperateGPSensitivityThresholdDown : ScriptBase
    {
        private readonly IScreen _confWidget;
        private const double MinDiffLvl = 1;
        /// <summary>
        /// Generator level in µV used for the first probe at each frequency; FindStartLevel also
        /// restores it after a probe that falls out of range.
        /// </summary>
        private const double LevelStart = 1000;
        /// <summary>
        /// Subtracted from the level at which a threshold check first fails, to give the reported
        /// threshold. The level itself shrinks by division in DecrenentLevel, not by this step.
        /// </summary>
        private const double LevelStep = 0.1;
        /// <summary>
        /// Lower bound of every descending level loop and of the first binary search. A level below
        /// this ends the loop for the current threshold.
        /// </summary>
        private const double LevelStop = 0.5;
        /// <summary>
        /// DDM value set on the generator before the sweep; CheckRruMeasureInRange measures the
        /// deviation of the received value from it.
        /// </summary>
        private const double Ddm = 75;
        private const string ResultKey = "GPSensDn_r";
        private const string FDURes = "fDG";
        private const string SDURes = "sDG";
        private const string ADURes = "aDG";
        private const string DURes = "DG_r";
        private const string FreqFromKey = "GfrStartDn";
        private const string FreqToKey = "GfrStopDn";
        /// <summary>
        /// Set while a combo handler rebuilds the other combo's list and selects an item in code,
        /// so that both handlers ignore the selection events this raises.
        /// </summary>
        private bool _isInternalChange;
        private GpSensitivityThresholdDownFreqGrid _freqPrm;
        /// <summary>
        /// Range bounds in MHz. They are replaced by the persisted settings once the configuration
        /// widget is built.
        /// </summary>
        private double _freqFrom = 108.1;
        private double _freqTo = 111.95;
        /// <summary>
        /// Holds every UI subscription so that Dispose can release them.
        /// </summary>
        private readonly Stack<IDisposable> _subscription = new Stack<IDisposable>();        
        private bool _isFullRangeFreq = true;
        /// <summary>
        /// Multiplies the per-frequency time by the number of frequencies to be measured. freq is
        /// in Hz, and only values that fall within _freqFrom.._freqTo MHz count when the full range
        /// is off. Example: 10 frequencies at 3 min 1 s each give 1810 s.
        /// </summary>
        private TimeSpan CalculateTime(IEnumerable<int> freq, TimeSpan oneFreq)
        {
            if (!_isFullRangeFreq)
                return
                    TimeSpan.FromSeconds(oneFreq.TotalSeconds *
                                         freq.Count(__ => __/1E+6 >= _freqFrom && __/1E+6 <= _freqTo));
            return TimeSpan.FromSeconds(oneFreq.TotalSeconds * freq.Count());
        }
        private IScreen CreateConfigurationWidget()
        {
            var main = new ControlsGroupViewModel
            {
                DisplayName = "Сетка частот",
            };
            // Settings come from the IoC container. A fresh default object is used when nothing
            // has been stored yet.
            var provider = IoC.Get<IUserSettingsProvider>();
            _freqPrm = provider.GetAllUserSetting<GpSensitivityThresholdDownFreqGrid>() ??
                       new GpSensitivityThresholdDownFreqGrid();
            var cmbFrom = new ComboBoxViewModel
            {
                DisplayName = "Начало",
                IsEnabled = !_freqPrm.IsFullFreqGrid,
            };
            var cmbTo = new ComboBoxViewModel
            {
                DisplayName = "Конец",
                IsEnabled = !_freqPrm.IsFullFreqGrid,
            };
            var checkBox = new CheckBoxViewModel
            {
                DisplayName = "Полный диапазон частот",
                IsChecked = _freqPrm.IsFullFreqGrid,
                IsEnabled = true,
            };
            // avFreq maps display names to frequencies in Hz. Each use divides by 1E+6 to work in
            // MHz.
            Dictionary<string, int> avFreq = ArincWord033.GetAvailableFrequencies();
            // Toggling the full range saves the flag, enables the combos only when the range is
            // limited, and rewrites the displayed bounds. The bounds come from the first and last
            // dictionary entries when the full range is on, and from the chosen frequencies
            // otherwise. It then recalculates the time estimate and raises TotalTimeChanged.
            _subscription.Push(checkBox.OnChecked.Subscribe(a =>
            {
                _isFullRangeFreq = a;
                cmbFrom.IsEnabled = !a;
                cmbTo.IsEnabled = !a;
                _freqPrm.IsFullFreqGrid = a;
                provider.SetAllUserSetting(_freqPrm);
                if (!_isFullRangeFreq)
                {
                    ScriptResultsKeyValue[FreqFromKey] = new[]
                        {GetStringValue(ArincWord033.ConvertToGpFrequence(_freqFrom), 2)};
                    ScriptResultsKeyValue[FreqToKey] = new[]
                        {GetStringValue(ArincWord033.ConvertToGpFrequence(_freqTo), 2)};
                }
                else
                {
                    // On an empty dictionary FirstOrDefault and LastOrDefault give a default pair,
                    // so a frequency of 0 is converted.
                    ScriptResultsKeyValue[FreqFromKey] = new[]
                        {GetStringValue(ArincWord033.ConvertToGpFrequence(avFreq.FirstOrDefault().Value/1E+6), 2)};
                    ScriptResultsKeyValue[FreqToKey] = new[]
                        {GetStringValue(ArincWord033.ConvertToGpFrequence(avFreq.LastOrDefault().Value/1E+6), 2)};
                }

                EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value), TimeSpan.FromMinutes(3).Add(TimeSpan.FromSeconds(1)));//Epsilon
                Buble(new TotalTimeChanged());
            }));
            // The stored range is loaded only after the checkbox subscription is set up but before
            // the combos get their selections, so the initial displayed bounds and estimate use
            // the persisted values.
            _freqFrom = _freqPrm.FreqFrom;
            _freqTo = _freqPrm.FreqTo;
            _isFullRangeFreq = _freqPrm.IsFullFreqGrid;
            ScriptResultsKeyValue[FreqFromKey] =
                                new[] { GetStringValue(ArincWord033.ConvertToGpFrequence(_isFullRangeFreq ? avFreq.FirstOrDefault().Value/1E+6 : _freqFrom), 2) };
            ScriptResultsKeyValue[FreqToKey] =
                                new[] { GetStringValue(ArincWord033.ConvertToGpFrequence(_isFullRangeFreq ? avFreq.LastOrDefault().Value/1E+6 : _freqTo), 2) };

            EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value), TimeSpan.FromMinutes(3).Add(TimeSpan.FromSeconds(1)));//Epsilon
            // Each combo gets its own item instances, so the two lists can later be rebuilt
            // independently.
            var items1 = avFreq.Select(a => new ComboBoxItemViewModel
            {
                DisplayName = a.Key,
                Tag = a.Value / 1E+6,
            }).ToArray();
            var items2 = avFreq.Select(a => new ComboBoxItemViewModel
            {
                DisplayName = a.Key,
                Tag = a.Value / 1E+6,
            }).ToArray();
            cmbFrom.Items.AddRange(items1);
            cmbTo.Items.AddRange(items2);
            // Items are matched to the stored bounds with a 0.001 MHz tolerance because the tags
            // come from dividing Hz by 1E+6. If nothing matches, no item is selected.
            cmbFrom.SelectedItem = items1.FirstOrDefault(a => Math.Abs((double)a.Tag - _freqPrm.FreqFrom) < 0.001);
            cmbTo.SelectedItem = items2.FirstOrDefault(a => Math.Abs((double)a.Tag - _freqPrm.FreqTo) < 0.001);
            // Choosing a start saves it, rebuilds the end list and, when needed, moves the end as
            // described below. The guard flag is set before the end list is rebuilt, so the end
            // handler skips the events raised here.
            _subscription.Push(cmbFrom.OnSelected.Subscribe(a =>
            {
                if (_isInternalChange)
                    return;
                _freqFrom = (double)a.Tag;
                _freqPrm.FreqFrom = _freqFrom;
                provider.SetAllUserSetting(_freqPrm);
                ScriptResultsKeyValue[FreqFromKey] = new[]
                    {GetStringValue(ArincWord033.ConvertToGpFrequence(_freqFrom), 2)};
                _isInternalChange = true;
                cmbTo.Items.Clear();
                // The end list is limited to frequencies at or above the chosen start, so the
                // range can never be inverted. If the previous end falls outside the new list, the
                // first entry of the new list is selected and stored as the end.
                cmbTo.Items.AddRange(avFreq.Where(__ => (__.Value / 1E+6) >= _freqFrom)
                                            .Select(__ => new ComboBoxItemViewModel
                                            {
                                                DisplayName = __.Key,
                                                Tag = __.Value / 1E+6,
                                            }));
                // Prefers the current end if it is still in the list, and otherwise takes the
                // lowest remaining entry.
                var toItem = cmbTo.Items.FirstOrDefault(__ => Math.Abs((double)__.Tag - _freqTo) < 0.001) ?? cmbTo.Items.FirstOrDefault();
                cmbTo.SelectedItem = toItem;//чтобы не поаться в зацикловку
                // The end is saved and redisplayed only when the selection actually moved.
                if (toItem != null && Math.Abs((double)toItem.Tag - _freqTo) >= 0.001)
                {
                    _freqTo = (double)toItem.Tag;
                    _freqPrm.FreqTo = _freqTo;
                    provider.SetAllUserSetting(_freqPrm);
                    ScriptResultsKeyValue[FreqToKey] = new[]
                        {GetStringValue(ArincWord033.ConvertToGpFrequence(_freqTo), 2)};
                }
                EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value), TimeSpan.FromMinutes(3).Add(TimeSpan.FromSeconds(1)));//Epsilon
                Buble(new TotalTimeChanged());
                _isInternalChange = false;
            })); _subscription.Push(cmbTo.OnSelected.Subscribe(a =>
            {
                if (_isInternalChange)
                    return;
                _freqTo = (double)a.Tag;
                _freqPrm.FreqTo = _freqTo;
                provider.SetAllUserSetting(_freqPrm);
                ScriptResultsKeyValue[FreqToKey] = new[]
                    {GetStringValue(ArincWord033.ConvertToGpFrequence(_freqTo), 2)};
                _isInternalChange = true;
                cmbFrom.Items.Clear();
                cmbFrom.Items.AddRange(avFreq.Where(__ => (__.Value / 1E+6) <= _freqTo)
                                             .Select(__ => new ComboBoxItemViewModel
                                             {
                                                 DisplayName = __.Key,
                                                 Tag = __.Value / 1E+6,
                                             }));
                var fromItem = cmbFrom.Items.FirstOrDefault(__ => Math.Abs((double) __.Tag - _freqFrom) < 0.001) ?? cmbFrom.Items.LastOrDefault();
                cmbFrom.SelectedItem = fromItem;//чтобы не поаться в зацикловку
                if (fromItem != null && Math.Abs((double)fromItem.Tag - _freqFrom) >= 0.001)
                {
                    _freqFrom = (double)fromItem.Tag;
                    _freqPrm.FreqFrom = _freqFrom;
                    provider.SetAllUserSetting(_freqPrm);
                    ScriptResultsKeyValue[FreqFromKey] = new[]
                        {GetStringValue(ArincWord033.ConvertToGpFrequence(_freqFrom), 2)};
                }
                EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value), TimeSpan.FromMinutes(3).Add(TimeSpan.FromSeconds(1)));//Epsilon
                Buble(new TotalTimeChanged());
                _isInternalChange = false;
            }));
            // The checkbox comes first, so it appears above the two combos in the group.
            main.Items.AddRange(new List<IScreen>
            {
                checkBox,
                cmbFrom,
                cmbTo,
            });
            return main;
        }
        public OperateGPSensitivityThresholdDown(IAscdComplexService service,
                                       iDeviceLibrary lib,
                                       int sequenceNumber,
                                       IEnumerable<IScript> myDependencies) : base(service, lib, sequenceNumber, myDependencies, true, false)
        {
            Name = "Режим 'Работа'. GP. Чувствительность приемника. Понижение уровня";
            Description = "Определение границ 'схватывания', устойчивого детектирования и начала измерения РГМ с заданной точностью в рабочей сетке частот";
            IsNeedConfiguration = true;
            // The widget is built once here and the same instance is returned on every
            // GetConfigureViewModel call.
            _confWidget = CreateConfigurationWidget();
            IsDefaults = false;
        }
        public override IScreen GetConfigureViewModel()
        {
            return _confWidget;
        }

        public override void Dispose()
        {
            // The null-conditional call skips any null entry on the stack.
            _subscription.ForEach(a => a?.Dispose());
            base.Dispose();
        }

        public override void WriteChanges(OutputParameters value) { }


        /// <summary>
        /// Creates every result key with a dash placeholder. The four per-frequency arrays get one
        /// slot per available frequency, so that ScriptBody can overwrite slots by index. The range
        /// keys are then replaced with the actual bounds.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[]
            {
                Dash
            });
            ScriptResultsKeyValue.Add(FreqFromKey, new[]
            {
                Dash
            });
            ScriptResultsKeyValue.Add(FreqToKey, new[]
            {
                Dash
            });
            int count = new ArincWord033(Lib).GetAvailableFreqCount();
            string[] a0 = new string[count];
            string[] a1 = new string[count];
            string[] a2 = new string[count];
            string[] a3 = new string[count];
            for (int i = 0; i < count; i++)
            {
                a0[i] = Dash;
                a1[i] = Dash;
                a2[i] = Dash;
                a3[i] = Dash;
            }
            ScriptResultsKeyValue.Add(FDURes, a0);
            ScriptResultsKeyValue.Add(SDURes, a1);
            ScriptResultsKeyValue.Add(ADURes, a2);
            ScriptResultsKeyValue.Add(DURes, a3);
            var avFreq = ArincWord033.GetAvailableFrequencies();
            ScriptResultsKeyValue[FreqFromKey] =
                                new[] { GetStringValue(ArincWord033.ConvertToGpFrequence(_isFullRangeFreq ? avFreq.FirstOrDefault().Value/1E+6 : _freqFrom), 2) };
            ScriptResultsKeyValue[FreqToKey] =
                                new[] { GetStringValue(ArincWord033.ConvertToGpFrequence(_isFullRangeFreq ? avFreq.LastOrDefault().Value/1E+6 : _freqTo), 2) };
        }
        /// <summary>
        /// Linear search that matches within 0.001 and returns -1 when no element matches.
        /// </summary>
        private int GetIndex(IReadOnlyList<double> data, double value)
        {
            for (int i = 0; i < data.Count; i++)
                if (Math.Abs(data[i] - value) < 0.001)
                    return i;
            return -1;
        }
        #region ScriptBody

        /// <summary>
        /// Needs all three output parameters, otherwise it reports an error. It then prepares the
        /// generator: standby, defaults, DDM, commutation, RF on. The result arrays are copied so
        /// that each measured slot can be filled and written back after the loop. Cancelling at any
        /// point leaves the remaining slots as they were and makes the overall result Error.
        /// </summary>
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            if (!Param.RruOutputChannel.HasValue || !Param.SourceID.HasValue || !Param.AscdOutputSelection.HasValue)
            {
                progress("Необходим хотя бы один рабочий выход БРП");
                return ScriptResult.Error;
            }
            var sensGrid = new List<SensData>();
            var word033 = new ArincWord033(Lib)
            {
                SourceId = Param.SourceID.Value,
            };
            await SetStandbyMode(progress, CurrDevTypeEnum.Gspn1);
            await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Gspn1, progress, PublishGeneratorData);
            await Generator.Driver.SetDdm(Ddm);
            await Wait(0.5);
            await Ascd.Driver.SetGeneratorCommutation(EGeneratorCommutationEnum.AutoRfSynthesyzerOnly);
            await Gspn1AscdHelper.RfOn(Generator.Driver, progress);
            var fdu = ScriptResultsKeyValue[FDURes].ToArray();
            var sdu = ScriptResultsKeyValue[SDURes].ToArray();
            var adu = ScriptResultsKeyValue[ADURes].ToArray();
            var du = ScriptResultsKeyValue[DURes].ToArray();
            var AllFreqs = Net.Services.Mds.ArincWord033.GetAvailableFrequencies()
              .Select(a => a.Value / 1E+6).ToArray();
            // In full range the GP frequency list is used directly. Otherwise the frequencies in
            // the chosen MHz range are converted to GP frequencies. Either way the result slot is
            // found by looking each frequency up in fullGpFreq.
            var fullGpFreq = ArincWord033.GetGpAvailableFrequencies()
                   .Select(a => a.Value / 1E+6).ToArray();
            var freqs =_isFullRangeFreq
                ? fullGpFreq
                : AllFreqs.Where(a => a >= _freqFrom && a <= _freqTo)
                          .Select(a => ArincWord033.ConvertToGpFrequence(a));
            foreach (double f in freqs)
            {
                var index = GetIndex(fullGpFreq, f);
                if (cancel.IsCancellationRequested)
                    break;
                word033.Frequence = f;
                await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word033, Param.AscdOutputSelection.Value, progress);
                var sensValue = new SensData
                {
                    Freq = word033.GPFrequence
                };
                await Gspn1AscdHelper.SetFrequency(Generator.Driver, word033.GPFrequence, progress);
                #region // Определение уровня схватывания
                // Threshold search at one frequency. The level starts at 1000 µV and the first RRU
                // check lasts 1 s after a 5 s settle.
                double level = LevelStart;
                await Gspn1AscdHelper.SetGpPower(Generator.Driver, level, progress, PublishGeneratorData);
                await Wait(5);
                // Если сразу сработал - то только в большую сторону
                if (await CheckRruTriggered(Param.RruOutputChannel.Value, 1, progress))
                {
                    // If the receiver responded at full level, a binary search between 0.5 and
                    // 1000 µV gives the starting level for the descent.
                    level = await FindStartLevel(LevelStop, LevelStart, Param.RruOutputChannel.Value, progress);
                }
                else
                {
                    // Starting at 0.5 / 1.05, which is below LevelStop, skips all three loops. The
                    // thresholds keep their -1 markers, so the frequency is marked Failed and each
                    // value is shown as ">" plus that level.
                    level = 0.5;
                    DecrenentLevel(ref level);
                }
                // Phase one lowers the level by dividing by 1.05 until the measured deviation
                // leaves ±1.4. From 1000 µV this takes about 156 steps to drop below 0.5. The
                // level where the check failed is kept, not decremented, so the next phase starts
                // by testing that same level.
                while (level >= LevelStop)
                {
                    if (cancel.IsCancellationRequested)
                        break;
                    await Gspn1AscdHelper.SetGpPower(Generator.Driver, level, progress, PublishGeneratorData);
                    await Wait(0.5);
                    if (!await CheckRruMeasureInRange(Param.RruOutputChannel.Value, 1, progress))
                    {
                        sensValue.AccurateDetect = level - LevelStep;
                        adu[index] = GetStringValue(level - LevelStep, 2);
                        progress($"Уровень детектирования точностью 1.4 %: {GetStringValue(level - LevelStep, 2)} мкВ " +
                                 $"({GetStringValue(word033.GPFrequence, 2)} МГц)");
                        break;
                    }
                    DecrenentLevel(ref level);
                }
                if (cancel.IsCancellationRequested)
                    break;
                #endregion
                // Phase two continues from that level until CheckRruNotTriggered reports a
                // non-normal state at some point within a 5 s window. That gives the
                // stable-detection threshold.
                while (level >= LevelStop)
                {
                    if (cancel.IsCancellationRequested)
                        break;
                    await Gspn1AscdHelper.SetGpPower(Generator.Driver, level, progress, PublishGeneratorData);
                    await Wait(0.5);
                    if (await CheckRruNotTriggered(Param.RruOutputChannel.Value, 5, progress))
                    {
                        sensValue.StableDetect = level - LevelStep;
                        sdu[index] = GetStringValue(level - LevelStep, 2);
                        progress($"Уровень стабильного детектирования: {GetStringValue(level - LevelStep, 2)} мкВ " +
                                 $"({GetStringValue(word033.GPFrequence, 2)} МГц)");
                        break;
                    }
                    DecrenentLevel(ref level);
                }
                // A frequency passes when the stable threshold is at most 3 and the accurate one
                // at most 7.5, and neither still holds the -1 marker. The marker checks are needed
                // because -1 would satisfy both bounds. Example: 2.4 and 6.1 give Passed, while a
                // missing stable value gives Failed.
                sensValue.Result = (sensValue.StableDetect <= 3) &&
                                   (sensValue.AccurateDetect <= 7.5) &&
                                   (Math.Abs(sensValue.StableDetect + 1) > 0.001) &&
                                   (Math.Abs(sensValue.AccurateDetect + 1) > 0.001)
                    ? ScriptResult.Passed
                    : ScriptResult.Failed;
                ResultCollection.Add(sensValue.Result);
                du[index] = sensValue.Result.GetDisplayName();
                if (cancel.IsCancellationRequested)
                    break;
                // Phase three descends further until the receiver does not report normal operation
                // within 1 s. That gives the first-detection threshold. It runs after the verdict
                // and does not affect it.
                while (level >= LevelStop)
                {
                    if (cancel.IsCancellationRequested)
                        break;
                    await Gspn1AscdHelper.SetGpPower(Generator.Driver, level, progress, PublishGeneratorData);
                    await Wait(0.5);
                    if (!await CheckRruTriggered(Param.RruOutputChannel.Value, 1, progress))
                    {
                        sensValue.FirstDetect = level - LevelStep;
                        fdu[index] = GetStringValue(level - LevelStep, 2);
                        progress($"Уровень начала детектирования: {GetStringValue(level - LevelStep, 2)} мкВ " +
                                 $"({GetStringValue(word033.GPFrequence, 2)} МГц)");
                        break;
                    }
                    DecrenentLevel(ref level);
                }
                // Any threshold that was never reached is shown as ">" plus the last level tried.
                if (Math.Abs(sensValue.FirstDetect + 1) < 0.001)
                    fdu[index] = $">{GetStringValue(level, 2)}";
                if (Math.Abs(sensValue.StableDetect + 1) < 0.001)
                    sdu[index] = $">{GetStringValue(level, 2)}";
                if (Math.Abs(sensValue.AccurateDetect + 1) < 0.001)
                    adu[index] = $">{GetStringValue(level, 2)}";
                sensGrid.Add(sensValue);

                if (cancel.IsCancellationRequested)
                    break;
            }
            ScriptResultsKeyValue[FDURes] = fdu;
            ScriptResultsKeyValue[SDURes] = sdu;
            ScriptResultsKeyValue[ADURes] = adu;
            ScriptResultsKeyValue[DURes] = du;
            // After the loop RF is turned off and commutation is switched back. The overall result
            // comes from GetMinResult unless the run was cancelled.
            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
            await Wait(0.5);
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Power, progress);
            var result = cancel.IsCancellationRequested ? ScriptResult.Error : GetMinResult();
            ScriptResultsKeyValue[ResultKey] = new[]
            {
                result.GetDisplayName()
            };
            return result;
        }
        /// <summary>
        /// Polls word 174 of the chosen channel every 100 ms for about period seconds. It returns
        /// true as soon as the SSM reads NormalOperation, and false if the word is not updated.
        /// Other SSM values keep polling until the time runs out, after which the method returns
        /// false. An unknown SSM value throws.
        /// </summary>
        protected async Task<bool> CheckRruTriggered(RruOutputChannel channel, double period = 3, ProgressCallback progress = null)
        {
            progress = progress ?? delegate { };
            DateTime outTime = DateTime.Now + TimeSpan.FromSeconds(period);
            RruState state;
            SArincWord174 word174;
            do
            {
                if (await IsWordUpdatedIls(a => a.Word174.Exist, progress))
                {
                    word174 = channel == RruOutputChannel.Channel1
                        ? (await Ascd.Driver.ArincWordsIls()).Channel1.Word174
                        : (await Ascd.Driver.ArincWordsIls()).Channel2.Word174;
                    switch (word174.Word.Ssm)
                    {
                        case ESsmBNREnum.FailureCondition:
                            state = RruState.TestFail;
                            break;
                        case ESsmBNREnum.NoComputedData:
                            state = RruState.Standby;
                            break;
                        case ESsmBNREnum.FunctionalTest:
                            state = RruState.TestOk;
                            break;
                        case ESsmBNREnum.NormalOperation:
                            progress.Invoke($"Состояние БРП: '{word174.Word.SsmGetInstance().GetBitfieldStringValue()}'");
                            return true;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    await Task.Delay(100);
                }
                else
                {
                    progress.Invoke("Состояние БРП: Неизвестно");
                    return false;
                }
            } while (DateTime.Now <= outTime);
            if (state == RruState.Triggered)
                progress.Invoke($"Состояние БРП: '{word174.Word.SsmGetInstance().GetBitfieldStringValue()}'");
            return state == RruState.Triggered;
        }
        /// <summary>
        /// Polls word 174 like CheckRruTriggered, but returns true as soon as the SSM reads
        /// anything other than NormalOperation. It returns false if the word is not updated, or if
        /// NormalOperation persists for the whole period.
        /// </summary>
        protected async Task<bool> CheckRruNotTriggered(RruOutputChannel channel, double period = 3, ProgressCallback progress = null)
        {
            progress = progress ?? delegate { };
            DateTime outTime = DateTime.Now + TimeSpan.FromSeconds(period);
            RruState state;
            SArincWord174 word174;
            do
            {
                if (await IsWordUpdatedIls(a => a.Word174.Exist, progress))
                {
                    word174 = channel == RruOutputChannel.Channel1
                        ? (await Ascd.Driver.ArincWordsIls()).Channel1.Word174
                        : (await Ascd.Driver.ArincWordsIls()).Channel2.Word174;
                    switch (word174.Word.Ssm)
                    {
                        case ESsmBNREnum.FailureCondition:
                            progress.Invoke($"Состояние БРП: '{word174.Word.SsmGetInstance().GetBitfieldStringValue()}'");
                            return true;
                        case ESsmBNREnum.NoComputedData:
                            progress.Invoke($"Состояние БРП: '{word174.Word.SsmGetInstance().GetBitfieldStringValue()}'");
                            return true;
                        case ESsmBNREnum.FunctionalTest:
                            progress.Invoke($"Состояние БРП: '{word174.Word.SsmGetInstance().GetBitfieldStringValue()}'");
                            return true;
                        case ESsmBNREnum.NormalOperation:
                            state = RruState.Triggered;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    await Task.Delay(100);
                }
                else
                {
                    progress.Invoke("Состояние БРП: Неизвестно");
                    return false;
                }
            } while (DateTime.Now <= outTime);
            if (state == RruState.Triggered)
                progress.Invoke($"Состояние БРП: '{word174.Word.SsmGetInstance().GetBitfieldStringValue()}'");
            return !(state == RruState.Triggered);
        }

        /// <summary>
        /// Binary search over [levelFrom, levelTo] for the lowest level at which the measurement
        /// stays in range. Each probe sets the midpoint, waits 2 s and runs a 5 s range check. An
        /// in-range probe searches the lower half; otherwise the level is put back to LevelStart
        /// and the upper half is searched. The search stops once the remaining half is at most 1 µV
        /// wide. Example: (0.5, 1000) probes 500.25 first, then 250.375 if in range.
        /// </summary>
        private async Task<double> FindStartLevel(double levelFrom,
                                                  double levelTo,
                                                  RruOutputChannel ch,
                                                  ProgressCallback progress)
        {
            double level = levelFrom + ((levelTo - levelFrom) / 2);
            await Gspn1AscdHelper.SetGpPower(Generator.Driver, level, progress);
            await Wait(2);
            if (await CheckRruMeasureInRange(ch, 5, progress))
            {
                if (level - levelFrom <= 1)
                    return level;
                return await FindStartLevel(levelFrom, level, ch, progress);
            }
            await Gspn1AscdHelper.SetGpPower(Generator.Driver, LevelStart, progress);
            if (levelTo - level <= 1)
                return levelTo;
            return await FindStartLevel(level, levelTo, ch, progress);
        }
        /// <summary>
        /// Lowers the level by a factor of 1.05, so each step is about 4.8% smaller than the last.
        /// </summary>
        private void DecrenentLevel(ref double level)
        {
            level = level / 1.05;
        }
        /// <summary>
        /// Resets the word statistics and, once the word is seen updated, reads min and max every
        /// 100 ms until the period ends. Values are scaled by 100 and compared with Ddm, and MaxErr
        /// is whichever deviation is larger in size. Any reading beyond ±1.4 returns false at once.
        /// Example: max 0.76 and min 0.745 give +1 and -0.5, so MaxErr is 1, which is in range.
        /// </summary>
        private async Task<bool> CheckRruMeasureInRange(RruOutputChannel channel, double period = 10, ProgressCallback progress = null)
        {
            DateTime exitTime = DateTime.Now + TimeSpan.FromSeconds(period);
            Stats result = new Stats();
            await Ascd.Driver.ResetStatistics();
            await Wait(0.5);
            if (!await IsWordUpdatedIls(a => a.Word174.Exist, progress))
                return false;
            while (exitTime >= DateTime.Now)
            {
                var stat = channel == RruOutputChannel.Channel1
                               ? (await Ascd.Driver.ArincWordValueStatistics()).Channel1.Word174
                               : (await Ascd.Driver.ArincWordValueStatistics()).Channel2.Word174;
                result = new Stats
                {
                    Ddm = Ddm,
                    Max = stat.MaxValue * 100,
                    Min = stat.MinValue *100,
                    MaxRel = stat.MaxValue * 100 - Ddm,
                    MinRel = stat.MinValue * 100 - Ddm,
                    Diff = stat.MaxValue - stat.MinValue
                };
                result.MaxErr = Math.Abs(result.MinRel) > Math.Abs(result.MaxRel)
                    ? result.MinRel
                    : result.MaxRel;
                if (Math.Abs(result.MaxErr) > 1.4)
                    return false;
                await Task.Delay(100);
            }
            // If the loop never ran, MaxErr keeps its initial 1 and the method returns true.
            return Math.Abs(result.MaxErr) <= 1.4;
        }
        #endregion ScriptBody

        #region subclasses

        /// <summary>
        /// Thresholds in µV for one frequency. -1 marks a threshold that was not found, and the
        /// verdict and the "&gt;" display both test for that marker.
        /// </summary>
        private class SensData
        {
            public double Freq;
            public ScriptResult Result;
            public double FirstDetect = -1;
            public double StableDetect = -1;
            public double AccurateDetect = -1;
        }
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
            /// The initial value of 1 is within the ±1.4 limit, so a check whose loop never reads
            /// statistics counts as in range.
            /// </summary>
            public double MaxErr = 1;
        }
        #endregion

    }
}
