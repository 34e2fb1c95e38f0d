/*
 * Runs an automatic test session for the block detected on the ASCD interface, and shows
 * connection and progress state in a status bar message. Each time the connected block changes,
 * UpdatePages saves the script selections of the previous ILS or VOR set, builds a new script list
 * through a factory, and applies the stored selections to it. RunScript asks for the unit serial
 * and collects equipment identifiers into _printConfig. It then runs the selected scripts on the
 * progress page and writes a text log and a DOCX act into a folder made for that run. _scripts,
 * _currentBlock, _printConfig and _runScriptCancellation are shared by these steps. Init must run
 * first, since it builds the first script list and subscribes to connection and block changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Mds;
using Net.Services.Utils;
using ElbeBex.Core;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard.Settings;
using ElbeBex.View;

namespace ElbeBex.Mds.Wizard
{
    public class TestWizardViewModel : WidgetViewModel, IEventHanlde<TotalTimeChanged>
    {
        /// <summary>
        /// Gives access to the ASCD interface, its driver, the generator and the oscilloscope; both
        /// the scripts and the status logic read from it.
        /// </summary>
        private readonly IAscdComplexService _service;
        /// <summary>
        /// Loads and stores, per script set type, which scripts are selected. The selection is kept
        /// by script name.
        /// </summary>
        private readonly ConfigurationManager _manager = new ConfigurationManager();
        private readonly IUddbNetService _urb;
        /// <summary>
        /// Holds the script view models for the current block. Both pages get this list, and
        /// UpdatePages replaces its contents in place.
        /// </summary>
        private readonly List<IScriptViewModel> _scripts;
        /// <summary>
        /// Holds the block the script list was built for. SaveScriptSet and the report names read
        /// it, and the block subscription compares new values against it.
        /// </summary>
        private EConnectedBlocksEnum _currentBlock;
        private PageBaseViewModel _currentPage;
        private bool _deviceNotConnection;
        private bool _deviceNotResponding;
        private string _iconName;
        private bool _isInProgress;
        /// <summary>
        /// Exists only while a run is active. Every path that cancels it also disposes it and sets
        /// it to null, so callers test for null with ?.
        /// </summary>
        private CancellationTokenSource _runScriptCancellation;
        private StatusBarMessage _lastMessage;
        /// <summary>
        /// Holds the operator, the serial and the run details. RunScript fills it, CreateAct reads
        /// it, and it is also saved as user settings.
        /// </summary>
        private readonly PrintConfig _printConfig;
        private CancellationTokenSource _ascdDisconnectCancel;

        public PageBaseViewModel StartPage { get; } = new ConfigurePageViewModel();

        /// <summary>
        /// Resolves IUddbNetService from the host container, because its DeviceLibrary is passed to
        /// the script factories. Both pages are activated here, and the start page is made current.
        /// </summary>
        public TestWizardViewModel(IAscdComplexService service, IUrbHost host, PrintConfig printConfig)
        {
            DisplayName = "Автоматический";
            IconName = "autorenew";
            _urb = host.IoC.Resolve<IUddbNetService>();
            _service = service;
            _printConfig = printConfig;
            _scripts = new List<IScriptViewModel>();
            ActivateItem(CurrentPage = StartPage);
            ActivateItem(ProgerssPage = new ProgressPageViewModel(_service.Ascd));
        }

        /// <summary>
        /// Rebuilds the status bar text from the connection state and the connected block.
        /// elapsedTime is int.MinValue when no elapsed time should be shown; the one-second sampler
        /// passes real seconds. For example, 75 appends "Прошло времени: 0:01:15".
        /// </summary>
        private void UpdateStatusMessage(int elapsedTime = int.MinValue)
        {

            // A lost connection takes priority, and no block details are shown.
            if (_service.Ascd.Connection.Value == ConnectionState.None)
            {
                LastMessage = new StatusBarMessage
                {
                    Message = "Нет связи с интерфейсом АСКД",
                    Type = MessageType.Warning
                };
                return;
            }

            var block = _service.Ascd.BlocksConnected.Value;

            switch (block)
            {
                // A missing block or several blocks at once is shown as an error, without a time
                // estimate.
                case EConnectedBlocksEnum.None:
                case EConnectedBlocksEnum.Multiple:
                    LastMessage = new StatusBarMessage
                    {
                        Type = MessageType.Error,
                        Message = $"Блок: {block.GetDisplayName()}. Оператор: {_printConfig.UserName}"
                    };
                    break;
                // Only ILS and VOR show the serial, which is left out when empty, and the expected
                // time of the selected scripts.
                case EConnectedBlocksEnum.Ils:
                case EConnectedBlocksEnum.Vor:
                    LastMessage = new StatusBarMessage
                    {
                        Message =
                            $"Блок: {block.GetDisplayName()}{(string.IsNullOrEmpty(_printConfig.RruSN) ? "" : $" №{_printConfig.RruSN}")}. Оператор: {_printConfig.UserName}. Ожидаемое время выполнения: {GetTimeSelectedScripts()}.{(elapsedTime == int.MinValue ? "" : $" Прошло времени: {TimeSpan.FromSeconds(elapsedTime):g}.")}",
                        Type = MessageType.Info
                    };
                    break;
                case EConnectedBlocksEnum.Dme:
                    LastMessage = new StatusBarMessage
                    {
                        Type = MessageType.Info,
                        Message = $"Блок: {block.GetDisplayName()}. Оператор: {_printConfig.UserName}"
                    }; 
                    break;
                // Any block value not listed here throws.
                default: throw new ArgumentOutOfRangeException();
            }

        }

        /// <summary>
        /// Adds up the estimated times of the selected scripts and adds 10 seconds when the sum is
        /// not zero. For example, 30 s and 50 s give 90 s, shown as "0:01:30". With nothing
        /// selected the result is "0:00:00", with no extra time.
        /// </summary>
        private string GetTimeSelectedScripts()
        {
            var totalTime = TimeSpan.FromMilliseconds(_scripts.Where(a => a.IsSelected)
                .Select(a => a.EstimatedTime)
                .Sum(a => a.TotalMilliseconds));
            return (totalTime > TimeSpan.FromMilliseconds(0)
                ? totalTime + TimeSpan.FromSeconds(10)
                : totalTime).ToString("g", NumberFormatInfo.InvariantInfo);
        }

        public bool IsInProgress
        {
            get => _isInProgress;
            set
            {
                if (value == _isInProgress) return;
                _isInProgress = value;
                NotifyOfPropertyChange(() => IsInProgress);
            }
        }

        /// <summary>
        /// Initialises the start page and then the progress page, subscribes to connection and
        /// block changes for as long as cancelToken lives, builds the script list for the block
        /// connected now, and only then calls the base Init.
        /// </summary>
        public override async Task<bool> Init(CancellationToken cancelToken)
        {
            await StartPage.Init(cancelToken);
            await ProgerssPage.Init(cancelToken);

            _service.Ascd.Connection.Subscribe(state =>
            {
                switch (state)
                {
                    // On disconnect, a running test is cancelled, and so is _ascdDisconnectCancel.
                    // The cleanup in RunScript's finally block then returns to the start page.
                    case ConnectionState.None:
                        DeviceNotResponding = false;
                        DeviceNotConnection = true;
                        if (IsInProgress)
                        {
                            _runScriptCancellation?.Cancel();
                            _runScriptCancellation?.Dispose();
                            _runScriptCancellation = null;
                            _ascdDisconnectCancel?.Cancel();
                            _ascdDisconnectCancel?.Dispose();
                            _ascdDisconnectCancel = null;
                        }
                        break;
                    // While connecting, only the not-responding flag is raised, so an earlier
                    // not-connected flag stays as it was.
                    case ConnectionState.Connecting:
                        DeviceNotResponding = true;
                        break;
                    case ConnectionState.Connected:
                        DeviceNotResponding = false;
                        DeviceNotConnection = false;
                        break;
                    default: throw new ArgumentOutOfRangeException(nameof(state), state, null);
                }

                UpdateStatusMessage();

            }, cancelToken);


            // A repeated value for the block already loaded is ignored. Any other change stops a
            // running test, rebuilds the script list for the new block, and returns to the start
            // page.
            _service.Ascd.BlocksConnected.Subscribe(block =>
            {
                if (_currentBlock == block) return;
                if (IsInProgress)
                {
                    _runScriptCancellation?.Cancel();
                    _runScriptCancellation?.Dispose();
                    _runScriptCancellation = null;
                }
                IsInProgress = false;
                UpdatePages(block);
                CurrentPage = StartPage;
                UpdateStatusMessage();
            }, cancelToken);

            UpdatePages(_service.Ascd.BlocksConnected.Value);
            UpdateStatusMessage();

            return await base.Init(cancelToken);

        }

        public string IconName
        {
            get => _iconName;
            set
            {
                if (value == _iconName) return;
                _iconName = value;
                NotifyOfPropertyChange(() => IconName);
            }
        }

        /// <summary>
        /// Cancels a running test. RunScripts and the elapsed-time sampler both observe this token.
        /// </summary>
        public void CancelButton()
        {
            _runScriptCancellation?.Cancel();
            _runScriptCancellation?.Dispose();
            _runScriptCancellation = null;
        }

        /// <summary>
        /// Does nothing unless at least one script is selected on the start page. Otherwise it
        /// creates the run token and does the whole run on a background task, which also marks the
        /// view model as busy.
        /// </summary>
        public void RunScript()
        {

            if (!StartPage.List.Items.Any(a => a.IsSelected)) return;


            _runScriptCancellation = new CancellationTokenSource();

            Task.Factory.StartNew(async () =>
            {
                IsInProgress = true;

                try
                {
                    var vm = new SNConfigViewModel();
                    bool? result;
                    // Shows the serial dialog on the UI thread until it returns a non-null result
                    // with a serial set. If the dialog closes with false while the serial is still
                    // empty, it opens again.
                    do
                    {
                        vm.LoadFrom(_printConfig);
                        result = null;
                        Execute.OnUIThread(() => result = IoC.Get<IWindowManager>().ShowDialog(vm));
                        vm.SaveTo(_printConfig);
                    } while (result == null || string.IsNullOrEmpty(_printConfig.RruSN));

                    // A dialog closed with false ends the run here. The finally block still clears
                    // the token and returns to the start page.
                    if (result != null && !result.Value) return;

                    UpdateStatusMessage();

                    var timeStart = DateTime.Now;

                    // Produces, once per second, the number of whole seconds since the start, e.g.
                    // 90.4 s gives 90. This value feeds the status bar while the run is active.
                    var sampler = new CallbackSampler<int>(
                        TimeSpan.FromSeconds(1),
                        TimeSpan.FromSeconds(1),
                        () => Task.FromResult((int)Math.Round((DateTime.Now - timeStart).TotalSeconds)),
                        _runScriptCancellation.Token);

                    sampler.Where(a => !a.IsError && IsInProgress).Select(a => a.Value).Subscribe(UpdateStatusMessage);

                    // Disposes the sampler when the run token is cancelled, which happens at
                    // latest in the finally block.
                    _runScriptCancellation.Token.Register(() => sampler?.Dispose());

                    // Devices are queried only while connected. A device that is not connected is
                    // recorded as "---". The system ID is a copy of the ASCD serial.
                    _printConfig.AscdId = _service.Ascd.Connection.Value == ConnectionState.Connected
                        ? await Drivers.MdsHelper.GetSerialNumber(_service.Ascd.Driver) : "---";
                    _printConfig.SystemId = _printConfig.AscdId;
                    _printConfig.GeneratorId = _service.Generator.State == ConnectionState.Connected
                        ? await _service.Generator.GetSerialNumber() : "---";
                    _printConfig.OscilloscopeModel = _service.Oscilloscope.State == ConnectionState.Connected
                        ? await _service.Oscilloscope.GetModel() : "---";
                    _printConfig.OscilloscopeId = _service.Oscilloscope.State == ConnectionState.Connected
                        ? await _service.Oscilloscope.GetSerialNumber() : "---";
                    // Formats the start time invariantly so that the act and the folder and file
                    // names use the same text.
                    _printConfig.TimeStart = timeStart.ToString("dd/MM/yyyy HH:mm:ss", DateTimeFormatInfo.InvariantInfo);

                    var dirName = CreateAndGetSaveDirectory(_currentBlock, StartPage.SaveDirectory,
                        _printConfig.RruSN, _printConfig.TimeStart);

                    // Saves the print settings, including the serial just entered, as user
                    // settings.
                    IoC.Get<IUserSettingsProvider>().SetAllUserSetting(_printConfig, false);

                    // Screenshots go into the Img folder of the run. CreateAct later puts every
                    // file from that folder into the act.
                    ProgerssPage.SaveDirectory = dirName + Path.DirectorySeparatorChar + "Img";
                    ProgerssPage.Update(_scripts);

                    CurrentPage = ProgerssPage;

                    // Clears stored data from unselected scripts so that they add nothing stale to
                    // the act.
                    _scripts.Where(a => !a.IsSelected).ForEach(a => a.Script.ClearScriptData());

                    await ProgerssPage.RunScripts(_runScriptCancellation.Token);

                    // The overall result is the lowest numeric ScriptResult among the selected
                    // scripts, so one lower-valued result decides the whole run.
                    _printConfig.CommonResult =
                        (ScriptResult)_scripts.Where(a => a.IsSelected).Select(a => (int)a.Result).Min();

                    // Both lists keep the order of _scripts, which matches the rows of the fixed
                    // tables in the act. "Нет" marks a script that was not selected or has no
                    // elapsed time.
                    _printConfig.SelectedScripts = _scripts.Select(a => a.IsSelected ? "Да" : "Нет").ToList();

                    _printConfig.ElapsedTimes = _scripts.Select(a => string.IsNullOrEmpty(a.ElapsedTime) ? "Нет" : a.ElapsedTime);

                    var now = DateTime.Now;
                    _printConfig.TimeStop = now.ToString("dd/MM/yyyy HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    // The elapsed time is rounded to whole seconds, e.g. 3725.4 s gives "1:02:05".
                    _printConfig.ElapsedTime =
                        TimeSpan.FromSeconds(Math.Round((now - timeStart).TotalSeconds)).ToString("g",
                            DateTimeFormatInfo.InvariantInfo);

                    await PrintReport(dirName, _printConfig.TimeStart);
                }
                catch (Exception e)
                {
                    IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка при выполнении тестов", e);
                }
                finally
                {
                    _runScriptCancellation?.Cancel();
                    _runScriptCancellation?.Dispose();
                    _runScriptCancellation = null;

                    this.CurrentPage = StartPage;
                    IsInProgress = false;
                }

            }, Cancel);
        }

        /// <summary>
        /// Writes the progress messages of each script in Windows-1251 encoding, under a header
        /// with the script name, and overwrites any existing file. Scripts without messages are
        /// skipped entirely.
        /// </summary>
        private static void CreateLog(IEnumerable<IScriptViewModel> scripts, string filePath)
        {
            using (var sw = new StreamWriter(filePath, false, Encoding.GetEncoding(1251)))
            {
                foreach (var script in scripts)
                {
                    if (!script.ProgressMessages.Any()) continue;

                    sw.WriteLine($"=========== {script.DisplayName} ===========");
                    foreach (var message in script.ProgressMessages)
                    {
                        sw.WriteLine($"{message.DateTime.ToString("dd/MM/yyyy HH:mm:ss", DateTimeFormatInfo.InvariantInfo)} => {message.Message}");
                    }
                }
            }
        }

        public StatusBarMessage LastMessage
        {
            get => _lastMessage;
            set
            {
                if (Equals(value, _lastMessage)) return;
                _lastMessage = value;
                NotifyOfPropertyChange(() => LastMessage);
            }
        }

        /// <summary>
        /// Fills the DOCX template for ILS or VOR and saves it to filePath. For any other block no
        /// file is written. Images come from the Img folder next to filePath, and each tag name is
        /// the image file name without its extension.
        /// </summary>
        private static void CreateAct(IEnumerable<IScript> scripts, string filePath, EConnectedBlocksEnum block, PrintConfig config)
        {
            DocxTemplate report = null;

            if (block == EConnectedBlocksEnum.Ils)
            {
                using (var strm = new MemoryStream(ReportTemplate.Report_RRU_ILS85))
                {
                    report = new DocxTemplate(strm);
                }
            }

            if (block == EConnectedBlocksEnum.Vor)
            {
                using (var strm = new MemoryStream(ReportTemplate.Report_RRU_VOR85))
                {
                    report = new DocxTemplate(strm);
                }
            }

            if (report == null) return;

            var pngDirectoryName = Path.GetDirectoryName(filePath);
            var pngFiles = Directory.EnumerateFiles(pngDirectoryName + Path.DirectorySeparatorChar + "Img");
            foreach (var pngFile in pngFiles)
            {
                report.Image(Path.GetFileNameWithoutExtension(pngFile), pngFile);
            }

            // Only ScriptResult.Passed is written as conforming; every other result is written as
            // not conforming.
            report.Tag(config.CommonResultTag,
                config.CommonResult == ScriptResult.Passed
                    ? "соответствует"
                    : "НЕ СООТВЕТСТВУЕТ");

            report.Tag(config.UserNameTag, config.UserName);
            report.Tag(config.AscdIdlTag, config.AscdId);
            report.Tag(config.SystemIdlTag, config.SystemId);
            report.Tag(config.GeneratorIdlTag, config.GeneratorId);
            report.Tag(config.OscilloscopeModelTag, config.OscilloscopeModel);
            report.Tag(config.OscilloscopeIdTag, config.OscilloscopeId);
            report.Tag(config.RruSNTag, config.RruSN);
            report.Tag(config.TimeStartTag, config.TimeStart);
            report.Tag(config.TimeStopTag, config.TimeStop);
            report.Tag(config.ElapsedTimeTag, config.ElapsedTime);

            foreach (var script in scripts)
            {
                // A result with more than two values fills a fixed table. One or two values fill
                // the key tag, and a second value also fills the key tag with "_r" appended. For
                // example, ["a", "b"] sets key to "a" and key_r to "b". An empty result puts null
                // into the key tag.
                foreach (var scriptResult in script.ScriptResultsKeyValue)
                {
                    var arr = scriptResult.Value.ToArray();
                    if (arr.Length > 2)
                    {
                        report.FixedTable(scriptResult.Key,arr);
                    }
                    else
                    {
                        report.Tag(scriptResult.Key, arr.FirstOrDefault());

                        if (arr.Length == 2)
                        {
                            report.Tag($"{scriptResult.Key}_r", arr[1]);
                        }
                    }
                }
            }

            report.FixedTable(config.SelectedScriptsTag, config.SelectedScripts);
            report.FixedTable(config.ElapsedTimesTag, config.ElapsedTimes);

            report.Save(filePath);
            report.Dispose();
        }

        /// <summary>
        /// Replaces characters not allowed in file names with dots, such as the slashes and colons
        /// in the start time. It then builds root\ASCD Test Results\ILS-85\ILS_serial_time, or the
        /// VOR-85 equivalent. For other blocks only root\ASCD Test Results\ is used.
        /// CreateDirectory also creates missing parent folders and accepts folders that already
        /// exist.
        /// </summary>
        private string CreateAndGetSaveDirectory(EConnectedBlocksEnum block, string rootDir, string rruSN,
            string startTime)
        {
            startTime = Path.GetInvalidFileNameChars().Aggregate(startTime, (a, ch) => a.Replace(ch, '.'));
            rruSN = Path.GetInvalidFileNameChars().Aggregate(rruSN, (a, ch) => a.Replace(ch, '.'));
            var pth = rootDir + Path.DirectorySeparatorChar + "ASCD Test Results" + Path.DirectorySeparatorChar;

            if (block == EConnectedBlocksEnum.Ils)
            {
                pth = pth + "ILS-85" + Path.DirectorySeparatorChar + "ILS_" + rruSN + "_" + startTime;
            }

            if (block == EConnectedBlocksEnum.Vor)
            {
                pth = pth + "VOR-85" + Path.DirectorySeparatorChar + "VOR_" + rruSN + "_" + startTime;
            }

            Directory.CreateDirectory(pth);
            Directory.CreateDirectory(pth + Path.DirectorySeparatorChar + "Img");
            return pth;
        }

        /// <summary>
        /// Builds matching .docx and .txt names from the block, the serial, the cleaned start time
        /// with spaces turned into underscores, and a _passed or _failed suffix. It writes both
        /// files and opens the act on a background task. Errors are shown, not rethrown.
        /// </summary>
        public async Task PrintReport(string dirName, string timeStart)
        {
            timeStart = Path.GetInvalidFileNameChars()
                .Aggregate(timeStart, (current, ch) => current.Replace(ch, '.')).Replace(' ', '_');

            IsInProgress = true;

            // Any block that is not ILS gets the VOR_ prefix here.
            var reportFileName = dirName + Path.DirectorySeparatorChar
                                         + (_currentBlock == EConnectedBlocksEnum.Ils ? "ILS_" : "VOR_")
                                         + _printConfig.RruSN + "_" + timeStart
                                         + (_printConfig.CommonResult == ScriptResult.Passed ? "_passed" : "_failed") +
                                         ".docx";
            var logFileName = dirName + Path.DirectorySeparatorChar
                                      + (_currentBlock == EConnectedBlocksEnum.Ils ? "ILS_" : "VOR_")
                                      + _printConfig.RruSN + "_" + timeStart
                                      + (_printConfig.CommonResult == ScriptResult.Passed ? "_passed" : "_failed") +
                                      ".txt";
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    CreateLog(_scripts, logFileName);
                    CreateAct(_scripts.Select(a => a.Script), reportFileName, _currentBlock, _printConfig);
                    Process.Start("explorer.exe", $"\"{reportFileName}\"");
                }, Cancel);
            }
            catch (Exception e)
            {
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Произошла ошибка при создании отчета", e);
            }
            finally
            {
                IsInProgress = false;
            }
        }

        /// <summary>
        /// The previous selections must be saved before _currentBlock changes, because
        /// SaveScriptSet picks the set type from _currentBlock, not from its argument.
        /// </summary>
        private void UpdatePages(EConnectedBlocksEnum block)
        {
            // сохранить стерые настройки
            SaveAndResetScriptSet(_scripts.Select(a => a.Script));

            _currentBlock = block;
            _scripts.Clear();
            _scripts.AddRange(GetScripts(block).Select(a => new ScriptViewModel(a)));
            StartPage.Update(_scripts);
        }

        private void SaveAndResetScriptSet(IEnumerable<IScript> scripts)
        {
            SaveScriptSet(scripts);
            ResetScriptSet(scripts);
        }

        /// <summary>
        /// Only VOR and ILS have a script set. For none, several or DME blocks it returns null, so
        /// callers skip saving and building.
        /// </summary>
        private ScriptSetType? GetScriptSetType(EConnectedBlocksEnum block)
        {
            switch (block)
            {
                case EConnectedBlocksEnum.Vor: return ScriptSetType.Vor;
                case EConnectedBlocksEnum.Ils: return ScriptSetType.Ils;
                case EConnectedBlocksEnum.None:
                case EConnectedBlocksEnum.Multiple:
                case EConnectedBlocksEnum.Dme:
                    return null;
                default: throw new ArgumentOutOfRangeException(nameof(block), block, null);
            }
        }

        public void ResetScripts()
        {
            _scripts.ForEach(a => a.Reset());
        }

        /// <summary>
        /// Saves the selection under the set type of _currentBlock. Blocks without a set save
        /// nothing.
        /// </summary>
        private void SaveScriptSet(IEnumerable<IScript> scripts)
        {
            var type = GetScriptSetType(_currentBlock);
            if (type == null) return;

            switch (type.Value)
            {
                case ScriptSetType.Vor:
                    SaveConfiguration(ScriptSetType.Vor, scripts);
                    break;
                case ScriptSetType.Ils:
                    SaveConfiguration(ScriptSetType.Ils, scripts);
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        private static void ResetScriptSet(IEnumerable<IScript> scripts)
        {
            foreach (var script in scripts) script?.Reset();
        }

        /// <summary>
        /// Returns an empty list for blocks without a set. Otherwise it creates the set from the
        /// matching factory and applies the stored selections before returning it.
        /// </summary>
        private IEnumerable<IScript> GetScripts(EConnectedBlocksEnum block)
        {
            var type = GetScriptSetType(block);

            if (type == null) return new List<IScript>();

            IScriptFactory factory;

            switch (type.Value)
            {
                case ScriptSetType.Vor:
                    factory = new VorScriptFactory(_service, _urb.DeviceLibrary);
                    break;
                case ScriptSetType.Ils:
                    factory = new IlsScriptFactory(_service, _urb.DeviceLibrary);
                    break;
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            var scripts = factory.GetScripts().ToList();

            LoadAndApplyConfiguration(type.Value, scripts);

            return scripts;
        }


        /// <summary>
        /// Does nothing when the list is empty or no settings are stored. Any exception from the
        /// name lookup or the assignment is swallowed, so a script without a stored entry keeps its
        /// current selection.
        /// </summary>
        private void LoadAndApplyConfiguration(ScriptSetType type, ICollection<IScript> scripts)
        {
            if (!scripts.Any()) return;

            var settings = _manager.LoadSettings(type);
            if (settings == null) return;

            foreach (var script in scripts)
            {
                try
                {
                    var val = settings[script.Name];
                    script.IsSelected = val;
                }
                catch (Exception)
                {
                    // ignorable
                }
            }
        }

        /// <summary>
        /// Saves nothing for an empty list, so an empty set never overwrites stored selections.
        /// Script names must be unique, because ToDictionary throws on a repeated key.
        /// </summary>
        private void SaveConfiguration(ScriptSetType type, IEnumerable<IScript> scripts)
        {
            var scriptsArr = scripts as IScript[] ?? scripts.ToArray();

            if (!scriptsArr.Any()) return;

            var settings = scriptsArr.ToDictionary(script => script.Name, script => script.IsSelected);

            _manager.SaveSettings(type, settings);
        }

        /// <summary>
        /// Clears IsCurrentPage on the old page and sets it on the new one, so at most one page
        /// here is marked as current.
        /// </summary>
        public PageBaseViewModel CurrentPage
        {
            get => _currentPage;
            private set
            {
                if (Equals(value, _currentPage)) return;
                if (_currentPage != null)
                    _currentPage.IsCurrentPage = false;
                _currentPage = value;
                if (_currentPage != null)
                    _currentPage.IsCurrentPage = true;
                NotifyOfPropertyChange(() => CurrentPage);
            }
        }

        public PageBaseViewModel ProgerssPage { get; }

        public bool DeviceNotResponding
        {
            get => _deviceNotResponding;
            set
            {
                if (value == _deviceNotResponding) return;
                _deviceNotResponding = value;
                NotifyOfPropertyChange(() => DeviceNotResponding);
            }
        }

        public bool DeviceNotConnection
        {
            get => _deviceNotConnection;
            set
            {
                if (value == _deviceNotConnection) return;
                _deviceNotConnection = value;
                NotifyOfPropertyChange(() => DeviceNotConnection);
            }
        }

        /// <summary>
        /// Refreshes the status bar when a TotalTimeChanged message arrives. No elapsed time is
        /// passed, so the time estimate shows without it.
        /// </summary>
        public void Hanlde(TotalTimeChanged message)
        {
            UpdateStatusMessage();
        }
    }
}
