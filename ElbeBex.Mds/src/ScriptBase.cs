/*
 * Base class for test scripts that run on an ASCD bench with an optional generator and
 * oscilloscope. It works out whether a script may run, links the script to the scripts it depends
 * on, runs it as start, then body, then end, and offers shared helpers for the RRU modes and the
 * instruments. Availability is recalculated from device connection streams and from the status
 * events of dependencies, and every recalculation is published so that dependents recalculate in
 * turn. Selection flows down to dependencies, while deselection flows up through the same status
 * stream. Param is null until StartScript or Reset creates it, so any helper that reads Param
 * needs one of these to run first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using NLog;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;
using iDeviceLibrary = Tormeno.Net.Desc.iDeviceLibrary;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Базовый класс для скриптов
    /// </summary>
    public abstract class ScriptBase : ElbeBex.View.ScreenWithEvents, IScript, IUpdatable<OutputParameters>,
        IDependable<IScript>, IObservable<DeviceWaveFormDataArgs>, IObservable<GeneratorPack>, IDisposable
    {
        /// <summary>
        /// Static logger created by ScriptBase's static initializer, so it is named after this
        /// class even when a derived script writes to it.
        /// </summary>
        protected static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Device library, set once in the constructor; the SSM helpers pass it to the ARINC word
        /// wrappers.
        /// </summary>
        protected readonly iDeviceLibrary Lib;

        #region MyRegion
        /// <summary>
        /// Device handles copied from the service in the constructor; the availability checks and
        /// every helper below reach the hardware through these.
        /// </summary>
        protected IAscd Ascd;
        protected IGenerator Generator;
        protected IOscilloscope Oscilloscope;
        #endregion

        #region Layout

        /// <summary>
        /// Per-step results added by derived scripts; GetMinResult reduces them to one value, and
        /// Reset and ClearScriptData empty the list.
        /// </summary>
        protected List<ScriptResult> ResultCollection { get; } = new List<ScriptResult>();

        #endregion

        /// <summary>
        /// Default for sequenceNumber when the caller passes none; it is stored unchanged in
        /// SequenceNumber.
        /// </summary>
        protected const int UnsetSortValue = int.MinValue;

        /// <summary>
        /// Limits for derived scripts; in this class only Max66 is read, as a 100 ms pause between
        /// SSM polls.
        /// </summary>
        protected const int Min66 = 50;
        protected const int Min250 = 167;
        protected const int Max66 = 100;
        protected const int Max250 = 333;
        protected const int MinD66 = 25;
        protected const int MinD250 = 83;
        protected const int MaxD66 = 125;
        protected const int MaxD250 = 416;

        /// <summary>
        /// Placeholder text for derived scripts to show in place of a value.
        /// </summary>
        protected const string Dash = "n/a";

        /// <summary>
        /// No-op progress that RunScript uses when the caller passes none, so later steps can call
        /// progress without a null check.
        /// </summary>
        private static readonly ProgressCallback DefaultProgress = (message, p) => { };

        #region IScript

        /// <summary>
        /// Parameters read by the RRU helpers; null until StartScript or Reset assigns it, and
        /// filled by the dependencies in StartScript.
        /// </summary>
        protected OutputParameters Param;

        /// <summary>
        /// Holds the last observer given to the waveform Subscribe; see Subscribe below.
        /// </summary>
        private IObserver<DeviceWaveFormDataArgs> _waveFormDataObserver;

        private IObserver<GeneratorPack> _generatorDataObserver;

        /// <summary>
        /// Сигнализация о наличии в скрипте сохранённых данных, выделенных для вывода
        /// </summary>
        public bool IsDefaults { get; protected set; } = true;

        /// <summary>
        /// расчётное время выполнения скрипта
        /// </summary>
        public TimeSpan EstimatedTime { get; protected set; } = TimeSpan.FromSeconds(0);

        /// <summary>
        /// Коллекция результатов работы скрипта. Подготовлена для привязки.
        /// </summary>
        public Dictionary<string, IEnumerable<string>> ScriptResultsKeyValue { get; } = new Dictionary<string, IEnumerable<string>>();



        /// <summary>
        /// Dependencies in insertion order; the Dependencies setter only appends and never removes.
        /// </summary>
        protected readonly List<IScript> _dependencies;

        #endregion

        /// <summary>
        /// Writes this script's outputs into another script's parameters; StartScript calls it on
        /// every dependency that implements IUpdatable&lt;OutputParameters&gt;.
        /// </summary>
        public abstract void WriteChanges(OutputParameters value);

        /// <summary>
        /// Called from the constructor, Reset and ClearScriptData to refill the default results.
        /// When the constructor calls it, the body of the derived constructor has not run yet, so
        /// fields it sets are still unassigned.
        /// </summary>
        protected abstract void MakeDefautlScriptResult();

        /// <summary>
        /// The script's own test steps; RunScript awaits it only when StartScript has not left
        /// Result as Failed, and it stores the returned value in Result.
        /// </summary>
        protected abstract Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress);

        #region Reactive

        /// <summary>
        /// Source behind IObservable&lt;DeviceWaveFormDataArgs&gt;; PublishWaveData pushes into it.
        /// </summary>
        private readonly ObservableValue<DeviceWaveFormDataArgs> _onWaveFormDataObservable = new ObservableValue<DeviceWaveFormDataArgs>();

        /// <summary>
        /// Source behind IObservable&lt;GeneratorPack&gt;; PublishGeneratorData pushes into it,
        /// including from GeneratorOff during RF shutdown.
        /// </summary>
        private readonly ObservableValue<GeneratorPack> _onGeneratorDataObservable = new ObservableValue<GeneratorPack>();

        /// <summary>
        /// Fires on Reset and on ClearScriptData.
        /// </summary>
        private readonly System.Reactive.Subjects.Subject<System.Reactive.Unit> _onScripReset 
            = new System.Reactive.Subjects.Subject<System.Reactive.Unit>();

        /// <summary>
        /// Carries both Availability and Selected events; dependents filter them by Type.
        /// </summary>
        private readonly System.Reactive.Subjects.Subject<ScriptStatus> _onScripStatusChanged 
            = new System.Reactive.Subjects.Subject<ScriptStatus>();

        /// <summary>
        /// Fires only when the Result setter sees a new value.
        /// </summary>
        private readonly System.Reactive.Subjects.Subject<ScriptResult> _onScriptResultChanged
            = new System.Reactive.Subjects.Subject<ScriptResult>();

        /// <summary>
        /// Rebuilt by CheckAndSetAvailability; IsLocallyAvailable adds to it.
        /// </summary>
        private readonly List<string> _unAvailabilityReasons = new List<string>();
        /// <summary>
        /// Every subscription this script holds, disposed together in Dispose.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        #endregion

        /// <summary>
        /// The order matters here: the device handles are assigned before availability is computed,
        /// because IsLocallyAvailable reads them. The first availability value is set before any
        /// subscription exists, so it does not depend on an incoming event.
        /// </summary>
        protected ScriptBase(IAscdComplexService service, iDeviceLibrary lib, 
            int sequenceNumber = UnsetSortValue, IEnumerable<IScript> myDependencies = null,
            bool needGenerator = false, bool needOscilloscope = false)
        {
            Lib = lib;

            IsNeedGenerator = needGenerator;
            IsNeedOscilloscope = needOscilloscope;
            // Copies the given sequence into a new list, so later changes to the caller's
            // collection do not reach this script; null gives an empty list.
            _dependencies = myDependencies?.ToList() ?? new List<IScript>();

            #region MyRegion

            Ascd = service.Ascd;
            Generator = service.Generator;
            Oscilloscope = service.Oscilloscope;

            #endregion

            Name = "Basic script";
            // Initial availability reads each dependency's IsAvailable directly; with no
            // dependencies, All returns true.
            IsAvailable = IsLocallyAvailable(IsNeedGenerator, IsNeedOscilloscope)
                && Dependencies.All(a => a.IsAvailable);
            Result = ScriptResult.Unknown;
            Description = "";
            SequenceNumber = sequenceNumber;

            #region MyRegion

            // Any change in ASCD connection rechecks availability with the script's own device
            // needs.
            _subscriptions.Add(Ascd.Connection.Subscribe(_ => 
            {
                CheckAndSetAvailability(IsNeedGenerator, IsNeedOscilloscope);
            }));
            if (IsNeedGenerator)
            {
                // The generator's state is watched only when the script needs it; inside this
                // branch the literal true is equal to IsNeedGenerator.
                _subscriptions.Add(Generator.DeviceOnState.Subscribe(_ =>
                {
                    CheckAndSetAvailability(true, IsNeedOscilloscope);
                }));
            }

            if (IsNeedOscilloscope)
            {
                // The oscilloscope's state is watched only when the script needs it; inside this
                // branch the literal true is equal to IsNeedOscilloscope.
                _subscriptions.Add(Oscilloscope.DeviceOnState.Subscribe(_ =>
                {
                    CheckAndSetAvailability(IsNeedGenerator, true);
                }));
            }

            // This is the only place the flag is set. If the script is built with no dependencies,
            // CheckAndSetAvailability ignores dependency availability, and the Dependencies setter
            // adds no availability subscriptions, even for dependencies added later.
            if (!Dependencies.Any())
            {
                _isIgnoringAvailabilityDependencies = true;
            }

            foreach (var dep in Dependencies)
            {
                // A change in a dependency's availability rechecks this script.
                // CheckAndSetAvailability then publishes this script's own Availability event, so
                // the change travels up every chain of dependents.
                _subscriptions.Add(dep.OnScriptStatusChanged.Where(a => a.Type == StatusType.Availability)
                    .Subscribe(_ =>
                {
                    CheckAndSetAvailability(IsNeedGenerator, IsNeedOscilloscope);
                }));

                // Deselecting a dependency deselects this script. Selecting a dependency does
                // nothing here, so deselection travels upward while the IsSelected setter pushes
                // selection downward.
                _subscriptions.Add(dep.OnScriptStatusChanged.Where(a => a.Type == StatusType.Selected)
                    .Subscribe(a =>
                {
                    if (!a.Value)
                    {
                        IsSelected = false;
                    }
                }));
            }

            #endregion

            // Fills the default results after all subscriptions are in place.
            MakeDefautlScriptResult();
        }

        #region Device Dependency

        public bool IsNeedGenerator { get; }
        public bool IsNeedOscilloscope { get; }


        /// <summary>
        /// Clears the reasons, lets IsLocallyAvailable add its reasons, then publishes availability
        /// even when the value has not changed, so subscribers get an event on every device or
        /// dependency tick. Example: the ASCD is connected, the generator is needed but
        /// disconnected, and there are no dependencies. The list then holds one generator reason
        /// and IsAvailable is false.
        /// </summary>
        private void CheckAndSetAvailability(bool isGenDepend, bool isOscilDepend)
        {
            _unAvailabilityReasons.Clear();
            var isLocalAvailable = IsLocallyAvailable(isGenDepend, isOscilDepend);
            var isDependenciesAvailable = _isIgnoringAvailabilityDependencies ||
                                          Dependencies.All(s => s.IsAvailable);

            if (!isDependenciesAvailable)
                _unAvailabilityReasons.Add("Не доступны скрипты, от которых есть зависимость");

            IsAvailable = isLocalAvailable && isDependenciesAvailable;

            PublishAvailabilityState(IsAvailable);
        }

        #endregion

        /// <summary>
        /// Picks the result with the smallest underlying integer, so the numeric order of
        /// ScriptResult decides which step outcome wins. An empty collection gives Unknown.
        /// Example: with results whose values are 2 and 0, the one with value 0 is returned.
        /// </summary>
        protected ScriptResult GetMinResult()
        {
            return ResultCollection.Any()
                ? (ScriptResult) ResultCollection.Select(a => (int) a).Min()
                : ScriptResult.Unknown;
        }

        /// <summary>
        /// Does nothing by default; derived scripts override it to react to parameter updates.
        /// </summary>
        public virtual void Update(OutputParameters value)
        {
        }

        /// <summary>
        /// Reports the pause, then returns a delay with a default of 0.5 s. InvariantCulture keeps
        /// the decimal point as '.', so the message shows "0.5" in any locale.
        /// </summary>
        protected Task Wait(double value = 0.5, ProgressCallback progress = null)
        {
            progress = progress ?? ((m, d) => { });
            progress(string.Format("Ожидание {0} сек.", value.ToString(CultureInfo.InvariantCulture)));
            return Task.Delay(TimeSpan.FromSeconds(value));
        }

        protected string AddressToString(int address)
        {
            // Converts to octal and pads on the left to three digits: 8 gives "010" and 28 gives
            // "034". Longer values are not cut, so 512 gives "1000".
            return Convert.ToString(address, 8).PadLeft(3, '0');
        }


        #region IScript

        public IEnumerable<IScript> Dependencies
        {
            get { return _dependencies; }
            // Merges instead of replacing. Each dependency not yet in the list, by Contains
            // equality, is added and subscribed. Ones already present are skipped, and so is a
            // second copy of the same item within value.
            set
            {
                foreach (var dependency in value)
                {
                    if (!_dependencies.Contains(dependency))
                    {
                        _dependencies.Add(dependency);

                        // Availability events are wired only when the script was built with
                        // dependencies; see the flag set in the constructor.
                        if (!_isIgnoringAvailabilityDependencies)
                        {
                            _subscriptions.Add(
                                dependency.OnScriptStatusChanged.Where(a => a.Type == StatusType.Availability)
                                    .Subscribe(_ => { CheckAndSetAvailability(IsNeedGenerator, IsNeedOscilloscope); }));
                        }

                        // Selected events are always wired, so deselecting a dependency added
                        // later still deselects this script.
                        _subscriptions.Add(
                            dependency.OnScriptStatusChanged.Where(a => a.Type == StatusType.Selected)
                                .Subscribe(a =>
                                {
                                    if (!a.Value)
                                    {
                                        IsSelected = false;
                                    }
                                }));
                    }
                }
            }
        }

        public string Name { get; protected set; }
        public string Description { get; protected set; }
        public int SequenceNumber { get; }

        /// <summary>
        /// Does nothing unless the script is both selected and available. ScriptBody is skipped
        /// when StartScript leaves Result as Failed, but EndScript still reports. Only ScriptBody
        /// receives the cancel token.
        /// </summary>
        public async Task RunScript(CancellationToken cancel, ProgressCallback progress = null)
        {
            progress = progress ?? DefaultProgress;
            if (IsSelected && IsAvailable)
            {
                await StartScript(progress);
                // Result is not cleared before this check; Reset sets it back to Unknown. A Failed
                // value set by StartScript, or one still set from an earlier run, skips the body.
                if (Result != ScriptResult.Failed)
                {
                    var result = await ScriptBody(cancel, progress);
                    Result = result;
                }

                await EndScript(progress);

            }
        }

        /// <summary>
        /// Базовый класс для начала скрипта.
        /// Расчитывает зависимости и устанавливает базовые параметры
        /// </summary>
        /// <param name="progress"></param>
        /// <returns></returns>
        protected virtual async Task StartScript(ProgressCallback progress)
        {
            // A dependency that is Failed or Unknown fails this script. Only Failed dependencies
            // add a detail line, and Unknown ones fail with no message. The method returns before
            // Param is rebuilt and before the bench settings are applied.
            if (_dependencies.Any(a => a.Result == ScriptResult.Failed || a.Result == ScriptResult.Unknown))
            {
                Result = ScriptResult.Failed;
                _resultDetails.AddRange(
                    _dependencies
                        .Where(a => a.Result == ScriptResult.Failed)
                        .Select(a => "Зависимый скрипт " + a.Name + " завершился неудачей"));
                return;
            }

            // Fresh parameters for each run, filled by each dependency in list order; dependencies
            // that do not implement IUpdatable<OutputParameters> are skipped.
            Param = new OutputParameters();
            foreach (var ch in Dependencies.Select(a => a as IUpdatable<OutputParameters>).IgnoreNulls())
            {
                ch.WriteChanges(Param);
            }

            progress(string.Format("Запуск скрипта: {0}", Name));
            // Runs after Param is filled, because SetDefaultSettings reads Param.OutputKit and
            // Param.RruInputSelection.
            await SetDefaultSettings(Param);
        }

        protected async Task SetDefaultSettings(OutputParameters parameters)
        {
            // Turns the generator off when it is used, resets both ASCD commutations, then
            // rewrites the output selector of whichever block is connected.
            if (IsNeedGenerator)
                await GeneratorOff();

            await Ascd.Driver.SetIlsCommutation(EIlsCommutationEnum.NAcdIls);
            await Ascd.Driver.SetVorCommutation(EVorCommutationEnum.NonCommutation);
            if (Ascd.BlocksConnected.Value == EConnectedBlocksEnum.IlsSelected)
            {
                var selector = await Ascd.Driver.GetIlsOutputSelector();
                selector.Control = EControlEnum.Work;
                selector.ManagementDataG = true;
                selector.ManagementDataK = true;
                selector.PcBan = EPkBanEnum.Disable;
                // The kit and the input selection are overwritten only when Param holds them;
                // otherwise the values read from the device stay.
                if (Param.OutputKit.HasValue)
                {
                    selector.Kit = Param.OutputKit.Value;
                }

                if (Param.RruInputSelection.HasValue)
                {
                    selector.InputSelection = Param.RruInputSelection.Value;
                }

                // Writes back by copying the changed selector's instance into the driver's, so
                // fields not touched above keep the values read from the device.
                await Ascd.Driver.SetIlsOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            }

            if (Ascd.BlocksConnected.Value == EConnectedBlocksEnum.VorSelected)
            {
                var selector = await Ascd.Driver.GetVorOutputSelector();

                selector.Control = EControlEnum.Work;
                selector.RpmBan = ERpmBanEnum.Disable;
                selector.AfumCorrect = EAfumStateEnum.Enable;
                selector.RpmSensitivity = ERpmSensitivityEnum.Normal;
                
                // Same read-modify-write as in the ILS branch; only control, RPM ban, AFUM
                // correction and RPM sensitivity are changed.
                await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            }
        }

        protected Task EndScript(ProgressCallback progress)
        {
            // Reports the script name and result, then completes synchronously.
            progress(string.Format("Завершение скрипта: {0}", Name));
            progress(string.Format("Результат: {0}", Result.GetDisplayName()));
            progress(string.Format("Подробности: {0}", Result.GetDisplayName()));
            return Task.FromResult(0);
        }

        protected async Task ResetStatistics(ProgressCallback progress)
        {
            progress("Сбрасываем статистику по словам");
            // Clears the word statistics on the ASCD; the IsWordUpdated polls read those
            // statistics.
            await Ascd.Driver.ResetStatistics();
        }

        private readonly List<string> _resultDetails = new List<string> { };
        
        private ScriptResult _result = ScriptResult.Unknown;
        public ScriptResult Result
        {
            get { return _result; }
            protected set
            {
                // Publishes only on change, so setting the same value twice fires one event.
                if (Equals(_result, value))
                    return;
                _result = value;
                _onScriptResultChanged.OnNext(_result);
            }
        }

        public IEnumerable<string> ResultDetails
        {
            // Live list: StartScript adds to it, and Reset and ClearScriptData clear it.
            get { return _resultDetails; }
        }

        /// <summary>
        /// Written only by the constructor and CheckAndSetAvailability.
        /// </summary>
        public bool IsAvailable { get; private set; }
        private bool _isSelected;
        private readonly bool _isIgnoringAvailabilityDependencies;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The equality check stops repeated publishes and ends the recursion through
                // dependencies.
                if (Equals(value, _isSelected))
                    return;

                _isSelected = value;
                PublishSelectedState(_isSelected);

                // Only true is pushed down. Setting the same value on each dependency runs that
                // dependency's setter, which pushes it further. Example: A depends on B, and B
                // depends on C. Selecting A selects B and C. Deselecting C deselects B through its
                // subscription, and then A.
                if (!_isSelected)
                    return;

                foreach (var dep in Dependencies)
                {
                    dep.IsSelected = _isSelected;
                }
            }
        }
        #endregion

        #region RruHelper

        /// <summary>
        /// Устанавливает БРП в режим Контроль. 
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="beacon"></param>
        /// <returns></returns>
        protected async Task<bool> SetSelfTestMode(ProgressCallback progress, 
            CurrDevTypeEnum beacon = CurrDevTypeEnum.Gs)
        {
            // Needs Param with RruOutputChannel. The first probe is silent, and both TestFail and
            // TestOk count as already in self-test mode, so true is returned without changing
            // anything.
            if (!Param.RruOutputChannel.HasValue)
            {
                progress("Нет испраных входных каналов ARINC-429. Невозможно считать состояние БРП");
                return false;
            }

            var state = await CheckRruState(Param.RruOutputChannel.Value, progress: null, beacon: beacon);
            switch (state)
            {
                case RruState.TestFail:
                case RruState.TestOk:
                    progress("Состояние БРП: 'Контроль'");
                    return true;
            }

            progress("Приведение БРП в режим 'Контроль'");

            // With IsRruSsmOk the mode is changed through the SSM of a sent ARINC word; otherwise
            // through the control discrete. The discrete path is judged only by the recheck below.
            if (Param.IsRruSsmOk)
            {
                var test = await SetSelfTestModeSsm(true, Lib);
                if (!test)
                {
                    progress("Не известен исправный вход БРП или № комплекта");
                    progress("Не удалось привести БРП в режим 'Контроль'");
                    return false;
                }
            }
            else
            {
                await MdsHelper.SetRruControlDiscrete(Ascd.Driver, EControlEnum.SelfTest);
            }

            //проверим что всё получилось
            var state2 = await CheckRruState(Param.RruOutputChannel.Value, beacon: beacon);
            // Success means the recheck gives TestFail or TestOk; Standby, Triggered or Unknown
            // give false.
            if (state2 != RruState.TestFail && state2 != RruState.TestOk)
            {
                progress("Не удалось перевести БРП в состояние 'Контроль'");
            }
            return state2 == RruState.TestFail || state2 == RruState.TestOk;

        }

        /// <summary>
        /// Устанавливает режим Контроля (true) и Работа (false) для ССМ 
        /// </summary>
        /// <param name="mode">Контроль - true, Работа - false</param>
        /// <param name="lib"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        protected Task<bool> SetSelfTestModeSsm(bool mode, iDeviceLibrary lib, ProgressCallback progress = null)
        {
            // Dispatches on the connected block; any other block gives false without touching the
            // device.
            progress = progress ?? ((m, d) => { });
            switch (Ascd.BlocksConnected.Value)
            {
                case EConnectedBlocksEnum.IlsSelected:
                    return SetSelfTestModeSsmIls(mode, Lib, progress);
                case EConnectedBlocksEnum.VorSelected:
                    return SetSelfTestModeSsmVor(mode, Lib, progress);
                default:
                    return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Reads the current custom word at address 28, rewrites its SSM (SsmOk for self-test,
        /// ClockTics for work) and its SourceId, and sends it on the ASCD output channel taken from
        /// Param. Returns false before any device call if AscdOutputSelection or SourceID is
        /// missing.
        /// </summary>
        protected async Task<bool> SetSelfTestModeSsmVor(bool mode, iDeviceLibrary lib, ProgressCallback progress = null)
        {
            progress = progress ?? ((m, d) => { });

            if (!Param.AscdOutputSelection.HasValue || !Param.SourceID.HasValue)
                return false;

            var packet = await Ascd.Driver.ReceiveCustomArincWord(28);
            // The address is forced to 28 before the word is copied into the wrapper.
            packet.Word.Address = 28;
            
            var word = new ArincWord034(lib);
            word.CopyFrom(packet.Word);
            word.Word.Ssm = mode ? ESsmBCDEnum.SsmOk : ESsmBCDEnum.ClockTics;
            word.SourceId = Param.SourceID.Value;
            // The wrapper's rebuilt word is copied back into the packet, so the packet's own send
            // settings stay in place.
            packet.Word.GetInstance().copyFrom(word.GetCustomWord().GetInstance());
            packet.Param.Channel = Param.AscdOutputSelection.Value;

            progress($"Перевод БРП в режим '{(mode ? "Контроль" : "Работа" )}'");
            // Self-test sends the packet as Icao with Send Start. For work, a Dis-type packet is
            // sent as Icao and Start, held for 3 s, then sent again as Dis and Normal. Any other
            // type is resent with only its SSM and source changed.
            if (mode)
            {
                packet.Param.Send = ESendEnum.Start;
                packet.TypeSend = EArincTypeSendEnum.Icao;
                await Ascd.Driver.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(packet.GetInstance()));
            }
            else
            {
                if (packet.TypeSend == EArincTypeSendEnum.Dis)
                {
                    packet.TypeSend = EArincTypeSendEnum.Icao;
                    packet.Param.Send = ESendEnum.Start;
                    await Ascd.Driver.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(packet.GetInstance()));

                    await Wait(3, progress);

                    packet.TypeSend = EArincTypeSendEnum.Dis;
                    packet.Param.Send = ESendEnum.Normal;
                    await Ascd.Driver.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(packet.GetInstance()));
                }
                else
                {
                    await Ascd.Driver.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(packet.GetInstance()));
                }
            }

            // True means the word was sent, not that the RRU changed mode; callers recheck with
            // CheckRruState.
            return true;
        }
        /// <summary>
        /// ILS form of SetSelfTestModeSsmVor: address 27 and the ArincWord033 wrapper, with the
        /// same preconditions and the same send sequence.
        /// </summary>
        protected async Task<bool> SetSelfTestModeSsmIls(bool mode, iDeviceLibrary lib, ProgressCallback progress = null)
        {
            progress = progress ?? ((m,d)=>{});

            if (!Param.AscdOutputSelection.HasValue || !Param.SourceID.HasValue)
                return false;

            var packet = await Ascd.Driver.ReceiveCustomArincWord(27);
            packet.Word.Address = 27;

            var word = new ArincWord033(lib);
            word.CopyFrom(packet.Word);
            word.Word.Ssm = mode ? ESsmBCDEnum.SsmOk : ESsmBCDEnum.ClockTics;
            word.SourceId = Param.SourceID.Value;
            packet.Word.GetInstance().copyFrom(word.GetCustomWord().GetInstance());
            packet.Param.Channel = Param.AscdOutputSelection.Value;

            progress(string.Format("Перевод БРП в режим '{0}'", mode ? "Контроль" : "Работа"));
            if (mode)
            {
                packet.Param.Send = ESendEnum.Start;
                packet.TypeSend = EArincTypeSendEnum.Icao;
                await Ascd.Driver.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(packet.GetInstance()));
            }
            else
            {
                if (packet.TypeSend == EArincTypeSendEnum.Dis)
                {
                    packet.TypeSend = EArincTypeSendEnum.Icao;
                    packet.Param.Send = ESendEnum.Start;
                    await Ascd.Driver.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(packet.GetInstance()));

                    await Wait(3);

                    packet.TypeSend = EArincTypeSendEnum.Dis;
                    packet.Param.Send = ESendEnum.Normal;
                    await Ascd.Driver.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(packet.GetInstance()));
                }
                else
                {
                    await Ascd.Driver.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(packet.GetInstance()));
                }
            }

            return true;
        }

        /// <summary>
        /// Polls the interval statistics of the selected RRU output channel until the getter
        /// returns a non-zero value. It reads at most 7 times, with 300 ms between reads (six
        /// pauses, about 1.8 s), and reports attempts 2 to 7. Without a channel in Param it returns
        /// false at once.
        /// </summary>
        protected async Task<bool> IsWordUpdatedVor(Func<SArincWordIntervalStatisticsVOR, long> existGetter, ProgressCallback progress)
        {
            if (!Param.RruOutputChannel.HasValue)
                return false;
            var iterator = 1;
            while (true)
            {
                // Only the branch for the chosen channel runs, so each attempt makes one driver
                // call; any value other than Channel1 reads Channel2.
                var statistics = Param.RruOutputChannel == RruOutputChannel.Channel1
                    ? (await Ascd.Driver.ArincWordIntervalStatisticsVor()).Channel1
                    : (await Ascd.Driver.ArincWordIntervalStatisticsVor()).Channel2;

                if (existGetter(statistics) != 0)
                {
                    return true;
                }

                iterator++;
                if (iterator >= 8)
                    return false;

                progress($"Отсутствует выдача слова. Попытка {iterator}");

                await Task.Delay(300);
            }
        }
        /// <summary>
        /// Same polling rules as IsWordUpdatedVor, applied to the ILS statistics.
        /// </summary>
        protected async Task<bool> IsWordUpdatedIls(Func<SArincWordIntervalStatisticsILS, long> existGetter, ProgressCallback progress)
        {
            if (!Param.RruOutputChannel.HasValue)
                return false;
            var iterator = 1;
            while (true)
            {
                var statistics = Param.RruOutputChannel == RruOutputChannel.Channel1
                    ? (await Ascd.Driver.ArincWordIntervalStatisticsIls()).Channel1
                    : (await Ascd.Driver.ArincWordIntervalStatisticsIls()).Channel2;

                if (existGetter(statistics) != 0)
                {
                    return true;
                }

                iterator++;
                if (iterator >= 8)
                    return false;

                progress($"Отсутствует выдача слова. Попытка {iterator}");

                await Task.Delay(300);
            }
        }

        /// <summary>
        /// Проверяет и устанавливает БРП в режим Работа 
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="beacon"></param>
        /// <returns></returns>
        protected async Task<bool> SetStandbyMode(ProgressCallback progress,
            CurrDevTypeEnum beacon = CurrDevTypeEnum.Gs)
        {
            // Steps up in three stages. It returns at once if the RRU is already in Standby.
            // Otherwise it sends the work SSM word and sets the discrete to Work, waits 1 s and
            // rechecks. Only then does it power-cycle the RRU and check a third time. The result
            // of the SSM send is ignored, so the discrete still runs when no word could be sent.
            if (!Param.RruOutputChannel.HasValue)
            {
                progress("Нет исправных выходных каналов ARINC-429. Невозможно считать состояние БРП");
                return false;
            }

            var state = await CheckRruState(Param.RruOutputChannel.Value, progress: null, beacon: beacon);
            if (state == RruState.Standby)
            {
                progress("Состояние БРП: 'Работа'");
                return true;
            }

            progress("Приведение БРП в режим 'Работа'");

            await SetSelfTestModeSsm(false, Lib);
            await MdsHelper.SetRruControlDiscrete(Ascd.Driver, EControlEnum.Work);
            //ждём сброса "контрольных" слов в бите SSM
            await Wait(1);
            var state2 = await CheckRruState(Param.RruOutputChannel.Value, beacon: beacon);

            // Standby after the discrete step skips the power cycle.
            if (RruState.Standby == state2) return true;

            // Выключение и включения питания БРП
            await MdsHelper.PowerOff(Ascd.Driver, progress);
            var powerOn = await MdsHelper.PowerOn(Ascd.Driver, progress);
            // A failed power-on ends with false and no final state check.
            if (!powerOn) return false;

                //проверим что всё получилось
            var state3 = await CheckRruState(Param.RruOutputChannel.Value, beacon: beacon);
            if (state3 != RruState.Standby)
            {
                progress("Не удалось перевести БРП в режим 'Работа'");
            }
            // Only Standby counts as success.
            return state3 == RruState.Standby;
        }

        /// <summary>
        /// Отправляет запрос на получение состояния БРП.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="period">Максимальное время, сек.</param>
        /// <param name="progress"></param>
        /// <param name="beacon"></param>
        /// <returns></returns>
        protected Task<RruState> CheckRruState(RruOutputChannel channel, double period = 3, ProgressCallback progress = null,
            CurrDevTypeEnum beacon = CurrDevTypeEnum.Gs)
        {
            // Any block other than ILS goes to the VOR check, which ignores beacon; the default
            // window is 3 s.
            progress = progress ?? ((m, d) => { });
            return Ascd.BlocksConnected.Value == EConnectedBlocksEnum.IlsSelected
                ? CheckRruStateIls(channel, period, progress, beacon)
                : CheckRruStateVor(channel, period, progress);
        }
/// <summary>
/// Polls the SSM of word 222 on the chosen channel until the deadline. NotWorking, SsmOk and
/// ClockTics return at once as TestFail, TestOk and Triggered. Standby keeps polling every 100 ms
/// and is returned only if it lasts to the deadline. Any other SSM throws
/// ArgumentOutOfRangeException, and a word that is never seen gives Unknown at once.
/// </summary>
protected async Task<RruState> CheckRruStateVor(RruOutputChannel channel, double period = 3, ProgressCallback progress = null)
{
    progress = progress ?? ((m, d) => { });

    // The deadline uses local wall-clock time, and each pass can also spend about 1.8 s inside
    // IsWordUpdatedVor, so the total can run past period.
    var outTime = DateTime.Now + TimeSpan.FromSeconds(period);

    SArincWord222 word222;
    RruState state;
    do
    {
        var isUpdated = await IsWordUpdatedVor(stat => stat.Word222.Exist, progress);
        if (isUpdated)
        {
            word222 = channel == RruOutputChannel.Channel1
                ? (await Ascd.Driver.ArincWordsVor()).Channel1.Word222
                : (await Ascd.Driver.ArincWordsVor()).Channel2.Word222;

            switch (word222.Word.Ssm)
            {
                case ESsmBNREnum.NotWorking:
                    progress($"Состояние БРП: '{InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())}'");
                    return RruState.TestFail;

                case ESsmBNREnum.Standby:
                    state = RruState.Standby;
                    break;

                case ESsmBNREnum.SsmOk:
                    progress($"Состояние БРП: '{InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())}'");
                    return RruState.TestOk;

                case ESsmBNREnum.ClockTics:
                    progress($"Состояние БРП: '{InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())}'");
                    return RruState.Triggered;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            await Task.Delay(Max66);
        }
        else
        {
            progress($"Состояние БРП: Неизвестно");
            return RruState.Unknown;
        }
    } while (DateTime.Now <= outTime);

    // Reached only after at least one Standby pass, so word222 and state are both assigned;
    // reports the last SSM read.
    progress($"Состояние БРП: '{InstanceAdapter.GetBitfieldStringValue(word222.Word.SsmGetInstance())}'");

    return state;
}

        protected async Task<RruState> CheckRruStateIls(RruOutputChannel channel, double period = 3, ProgressCallback progress = null, 
            CurrDevTypeEnum beacon = CurrDevTypeEnum.Gs)
        {
            // Chooses words by beacon: Gsn reads 173, Bpm reads 174 and Gs reads both. ILS and Vor
            // return Unknown without polling, and other values throw.
            progress = progress ?? ((m, d) => { });
            // The getters fix the chosen channel, so CheckRruStateIlsCommon does not need to know
            // it.
            Func<SArincWordIntervalStatisticsILS, long> exist173Getter = a => a.Word173.Exist;
            Func<SArincChannelsILS, ESsmBNREnum> ssm173Getter = a => channel == RruOutputChannel.Channel1
                ? a.Channel1.Word173.Word.Ssm
                : a.Channel2.Word173.Word.Ssm;
            Func<SArincChannelsILS, string> state173Getter = a => InstanceAdapter.GetBitfieldStringValue(channel == RruOutputChannel.Channel1
                ? a.Channel1.Word173.Word.SsmGetInstance()
                : a.Channel2.Word173.Word.SsmGetInstance());

            Func<SArincWordIntervalStatisticsILS, long> exist174Getter = a => a.Word174.Exist;
            Func<SArincChannelsILS, ESsmBNREnum> ssm174Getter = a => channel == RruOutputChannel.Channel1
                ? a.Channel1.Word174.Word.Ssm
                : a.Channel2.Word174.Word.Ssm;
            Func<SArincChannelsILS, string> state174Getter = a => InstanceAdapter.GetBitfieldStringValue(channel == RruOutputChannel.Channel1
                ? a.Channel1.Word174.Word.SsmGetInstance()
                : a.Channel2.Word174.Word.SsmGetInstance());

            switch (beacon)
            {
                case CurrDevTypeEnum.Gs:
                    //проверяем что не отказали после теста бпм
                    var stateLoc = await CheckRruStateIlsCommon(exist173Getter, ssm173Getter,
                        state173Getter, period, progress);

                    var state = await CheckRruStateIlsCommon(exist174Getter, ssm174Getter,
                        state174Getter, period, progress);
                    // The two words are polled one after the other, so Gs can take up to twice the
                    // window; the state with the larger underlying enum value is returned.
                    return (RruState) Math.Max((int) stateLoc, (int) state);
                case CurrDevTypeEnum.Gsn:
                    return await CheckRruStateIlsCommon(exist173Getter, ssm173Getter,
                        state173Getter, period, progress);
                case CurrDevTypeEnum.Bpm:
                    return await CheckRruStateIlsCommon(exist174Getter, ssm174Getter,
                        state174Getter, period, progress);
                case CurrDevTypeEnum.ILS:
                case CurrDevTypeEnum.Vor:
                    return RruState.Unknown;
                default:
                    throw new ArgumentOutOfRangeException("beacon", beacon, null);
            }
        }

        protected async Task<RruState> CheckRruStateIlsCommon(Func<SArincWordIntervalStatisticsILS, long> existGetter,
            Func<SArincChannelsILS, ESsmBNREnum> ssmGetter,
            Func<SArincChannelsILS, string> stateGetter,
            double period = 3,
            ProgressCallback progress = null)
        {
            // Same rules as CheckRruStateVor. Here the getters choose the word and extract its
            // SSM, and the full ILS word set is read on each pass after IsWordUpdatedIls confirms
            // the word is present.
            progress = progress ?? ((m, d) => { });

            var outTime = DateTime.Now + TimeSpan.FromSeconds(period);
            SArincChannelsILS channelsIls;
            RruState state;
            do
            {
                var isUpdated = await IsWordUpdatedIls(existGetter, progress);
                if (isUpdated)
                {
                    channelsIls = await Ascd.Driver.ArincWordsIls();
                    var word = ssmGetter(channelsIls);
                    switch (word)
                    {
                        case ESsmBNREnum.NotWorking:
                            progress($"Состояние БРП: '{stateGetter(channelsIls)}'");
                            return RruState.TestFail;

                        case ESsmBNREnum.Standby:
                            state = RruState.Standby;
                            break;

                        case ESsmBNREnum.SsmOk:
                            progress($"Состояние БРП: '{stateGetter(channelsIls)}'");
                            return RruState.TestOk;

                        case ESsmBNREnum.ClockTics:
                            progress($"Состояние БРП: '{stateGetter(channelsIls)}'");
                            return RruState.Triggered;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // Only a Standby reading reaches this pause; every other SSM has already
                    // returned or thrown.
                    await Task.Delay(Max66);
                }
                else
                {
                    progress($"Состояние БРП: Неизвестно");
                    return RruState.Unknown;
                }

            } while (DateTime.Now <= outTime);

            // As in the VOR version, this is reachable only after a Standby pass, so channelsIls
            // and state are set.
            progress($"Состояние БРП: '{stateGetter(channelsIls)}'");
            return state;

        }

        #endregion

        #region GeneratorHelper

        protected async Task GeneratorOff(ProgressCallback progress = null)
        {
            // When the generator is connected, beacon types other than Gs first get output power
            // set to 0.5 through Gspn1Helper. Then RF is switched off, with generator data
            // published through PublishGeneratorData, followed by a 0.5 s pause.
            progress = progress ?? ((m, pr) => { });

            if (Generator.State == CommonKit.ConnectionState.Connected)
            {
                if (Generator.Driver.BeaconType != CurrDevTypeEnum.Gs)
                {
                    await Gspn1Helper.SetPowerInuV(Generator.Driver, 0.5);
                }

                await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
                await Wait();
            }

            // Clears the generator commutation on the ASCD even when the generator is not
            // connected.
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.NonCommutation, progress);
        }

        #endregion

        #region OscilloscopeHelper

        /// <summary>
        /// Пропуск контрольного сигнала
        /// </summary>
        /// <param name="channel">Канал, где ожидается сигнал</param>
        /// <param name="progress">Сигнальный репортер</param>
        /// <returns>Задача</returns>
        protected async Task SkipCtrlSignal(ChannelEnum channel, ProgressCallback progress)
        {
            // Returns silently if the oscilloscope is not connected. Otherwise it saves the scope
            // settings and both commutations, switches the connected block's commutation, waits
            // for one triggered acquisition, then restores everything it saved.
            if (Oscilloscope.State != CommonKit.ConnectionState.Connected)
                return;

            var coupling = await Oscilloscope.Driver.GetCoupling(channel);
            var horizPos = await Oscilloscope.Driver.GetHorizontalPosition();
            var horizScale = await Oscilloscope.Driver.GetHorizontalScale();
            var vertPos = await Oscilloscope.Driver.GetVerticalPosition(channel);
            var vertScale = await Oscilloscope.Driver.GetVerticalScale(channel);
            var trMode = await Oscilloscope.Driver.GetTriggerMode();
            var trLvl = await Oscilloscope.Driver.GetTriggerLevel();
            var trType = await Oscilloscope.Driver.GetTriggerType();
            var trEdgeCoupling = await Oscilloscope.Driver.GetTriggerEdgeCoupling();

            // Both commutations are saved whatever block is connected, but only the connected
            // block's commutation is changed and restored.
            EVorCommutationEnum vorCommutation = await Ascd.Driver.GetVorCommutation();
            EIlsCommutationEnum ilsCommutation = await Ascd.Driver.GetIlsCommutation();

            if (Ascd.BlocksConnected.Value == EConnectedBlocksEnum.IlsSelected)
                await Ascd.Driver.SetIlsCommutation(EIlsCommutationEnum.CurrentCounter);
            if (Ascd.BlocksConnected.Value == EConnectedBlocksEnum.VorSelected)
                await Ascd.Driver.SetVorCommutation(EVorCommutationEnum.OscPulses);

            // A 1 s pause after switching and before the scope is reconfigured.
            await Task.Delay(1000);

            await Oscilloscope.Driver.SetCommonParameters(
                channel, CouplingEnum.Ac, TriggerMode.Normal, 0.4);
            await Oscilloscope.Driver.SetPositionParameters(
                channel, 0.01, 0.0, 0.2, 0);
            await Oscilloscope.Driver.SetTriggerSource(channel, TriggerType.EDGE);
            await Oscilloscope.Driver.SetTriggerType(TriggerType.EDGE);

            progress("Ожидание сигнала контрольного генератора.");
            // Waits for the acquisition with a limit of 35 in the driver's units; on success a
            // further 2.5 s pause follows before the restore.
            var waited = await Oscilloscope.Driver.RunAndWaitAcqComplete(35);
            if (waited)
            {
                progress("Обнаружен сигнал контрольного генератора.");

                await Task.Delay(2500);

                progress("Сигнал контрольного генератора успешно пропущен");
            }
            else
            {
                progress("Cигнал контрольного генератора не обнаружен.");
            }


            if (Ascd.BlocksConnected.Value == EConnectedBlocksEnum.IlsSelected)
                await Ascd.Driver.SetIlsCommutation(ilsCommutation);
            if (Ascd.BlocksConnected.Value == EConnectedBlocksEnum.VorSelected)
                await Ascd.Driver.SetVorCommutation(vorCommutation);

            await Oscilloscope.Driver.SetCoupling(channel, coupling);
            await Oscilloscope.Driver.SetHorizontalPosition(horizPos);
            await Oscilloscope.Driver.SetHorizontalScale(horizScale);
            await Oscilloscope.Driver.SetVerticalPosition(channel, vertPos);
            await Oscilloscope.Driver.SetVerticalScale(channel, vertScale);
            await Oscilloscope.Driver.SetTriggerMode(trMode);
            await Oscilloscope.Driver.SetTriggerLevel(trLvl);
            await Oscilloscope.Driver.SetTriggerType(trType);
            await Oscilloscope.Driver.SetTriggerEdgeCoupling(trEdgeCoupling);

            // Acquisition is restarted only when the saved trigger mode was Normal.
            if (trMode == TriggerMode.Normal)
            {
                await Oscilloscope.Driver.SetAcquireState(AcquireStateEnum.Run);
            }
        }

        #endregion

        #region IUpdatable

        /// <summary>
        /// Live list from the last availability check.
        /// </summary>
        public IEnumerable<string> UnAvailabilityReasons
        {
            get { return _unAvailabilityReasons; }
        }

        public void Reset()
        {
            // Result goes back to Unknown and publishes if it changed. Results and details are
            // cleared and defaults rebuilt, Param is replaced with an empty instance, and then
            // OnScriptReset fires.
            Result = ScriptResult.Unknown;
            ResultCollection.Clear();
            _resultDetails.Clear();
            ScriptResultsKeyValue.Clear();
            MakeDefautlScriptResult();
            Param = new OutputParameters();
            _onScripReset.OnNext(System.Reactive.Unit.Default);
        }
        #endregion

        public void ClearScriptData()
        {
            // Like Reset, but Result and Param are kept.
            ResultCollection.Clear();
            _resultDetails.Clear();
            ScriptResultsKeyValue.Clear();
            MakeDefautlScriptResult();
            _onScripReset.OnNext(System.Reactive.Unit.Default);
        }

        public IObservable<System.Reactive.Unit> OnScriptReset
        {
            get { return _onScripReset; }
        }

        private bool IsLocallyAvailable(bool isGenDepend, bool isOscilDepend)
        {
            // Adds one reason for each missing device and never clears the list;
            // CheckAndSetAvailability clears it first, and in the constructor it starts empty. The
            // device needs are parameters so callers can pass them directly.
            bool isDevCorrect = true;
            if (Ascd.Connection.Value != CommonKit.ConnectionState.Connected)
            {
                _unAvailabilityReasons.Add("Нет соединения с АСКД");
                isDevCorrect = false;
            }

            if (isGenDepend && Generator.State != CommonKit.ConnectionState.Connected)
            {
                _unAvailabilityReasons.Add("Нет соединения с генератором");        
                isDevCorrect = false;
            }

            if (isOscilDepend && Oscilloscope.State != CommonKit.ConnectionState.Connected)
            {
                _unAvailabilityReasons.Add("Нет соединения с осциллографом");
                isDevCorrect = false;
            }

            return isDevCorrect;
        }

        protected static string GetStringValue(double value, int digits = 2)
        {
            // Rounds, then formats with a fixed number of digits and '.' as the separator: 12.3456
            // with 2 gives "12.35", and with 0 gives "12". Math.Round's default mode rounds
            // midpoints to even.
            return Math.Round(value,digits)
                .ToString($"F{digits}", CultureInfo.InvariantCulture);
        }

        #region Dispose

        public virtual void Dispose()
        {
            // Disposes the subjects first, then every stored subscription; it is virtual so
            // derived scripts can release their own resources.
            _onScripReset?.Dispose();
            _onScripStatusChanged?.Dispose();
            _onScriptResultChanged?.Dispose();
            _onWaveFormDataObservable?.Dispose();
            _onGeneratorDataObservable?.Dispose();
            foreach (var s in _subscriptions)
            {
                s?.Dispose();
            }
        }

        #endregion

        protected void PublishWaveData(DeviceWaveFormDataArgs args, string tag = null)
        {
            // Sets Tag on the args object that was passed in, before pushing it to subscribers.
            args.Tag = tag;
            _onWaveFormDataObservable?.OnNext(args);
        }

        protected void PublishGeneratorData(GeneratorPack args)
        {
            _onGeneratorDataObservable?.OnNext(args);
        }

        protected void PublishAvailabilityState(bool state)
        {
            // Availability and Selected share one subject, and ScriptStatus carries the type that
            // dependents filter on.
            _onScripStatusChanged.OnNext(new ScriptStatus(StatusType.Availability, state));
        }

        protected void PublishSelectedState(bool state)
        {
            _onScripStatusChanged.OnNext(new ScriptStatus(StatusType.Selected, state));
        }

        public IObservable<ScriptStatus> OnScriptStatusChanged
        {
            get { return _onScripStatusChanged; }
        }

        public IObservable<ScriptResult> OnScriptResultChanged
        {
            get { return _onScriptResultChanged; }
        }

        public bool IsNeedConfiguration { get; set; }
        /// <summary>
        /// Returns null by default, meaning no configuration screen.
        /// </summary>
        public virtual Caliburn.Micro.IScreen GetConfigureViewModel()
        {
            return null;
        }

        public IDisposable Subscribe(IObserver<DeviceWaveFormDataArgs> observer)
        {
            // Stores the observer in a field and forwards through it, so each new call makes every
            // earlier subscription forward to the latest observer. Disposing a returned handle
            // ends only that subscription.
            _waveFormDataObserver = observer;
            return _onWaveFormDataObservable.Subscribe(args =>
                {
                    _waveFormDataObserver?.OnNext(args);
                });
        }

        public IDisposable Subscribe(IObserver<GeneratorPack> observer)
        {
            // Same pattern for generator data: the field holds the most recent observer, and every
            // live subscription forwards to it.
            _generatorDataObserver = observer;
            return _onGeneratorDataObservable.Subscribe(args =>
            {
                _generatorDataObserver?.OnNext(args);
            });
        }
    }
}
