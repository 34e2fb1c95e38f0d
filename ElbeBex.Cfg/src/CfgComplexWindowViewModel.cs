/*
 * Drives a window for viewing and editing a configuration complex that is loaded from a file or a
 * device, restored from a file, or created new. Commands such as CreateNew, Open, OpenDevice,
 * Migrate, Save, SaveAs and Print call the complex service and keep the loaded complex in the
 * shared _subject field. Each record of that complex is wrapped in a CfgPropertyViewModel and
 * placed in BrowsedItems. StartProcess and StopProcess set the busy and error flags. The SetState
 * helpers set the Can* flags that enable commands. Record edits arrive as events on Broker, which
 * mark the window as changed and can require a reboot on save. CreateNew, OpenFile, Open, Migrate
 * and CanClose first call CheckCurrentClosed, which offers to save pending changes or rolls a
 * device back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using Net.Services;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using ElbeBex.View;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;

namespace ElbeBex.Cfg
{
    /// <summary>
    /// MEF creates a new instance for each import because of the NonShared policy, so every window
    /// gets its own subject, collections and flags.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CfgComplexWindowViewModel : Screen, IEventable
    {
        /// <summary>
        /// Used as the default extension for the save dialogs in CreateNew and SaveAsFile.
        /// </summary>
        public const string DefaultExt = "*.cfg";

        /// <summary>
        /// Starts true to match _isBusy starting false. The IsBusy setter keeps the two flags
        /// opposite after that.
        /// </summary>
        private bool _isNotBusy = true;

        /// <summary>
        /// Runs once per window. It wires the services, builds both item collections with grouping
        /// and filtering, subscribes to broker events and user changes, and leaves IsBusy true
        /// until OnViewLoaded clears it.
        /// </summary>
        [ImportingConstructor]
        public CfgComplexWindowViewModel(IWindowManager windowManager, IUserSettingsProvider settings, IAuthService userManager, IUrbHost host)
        {
            _windowManager = windowManager;
            _settings = settings;
            _userManager = userManager;

            // _tracer logs record edits and saves. _consoleTracer logs plugin starts and copy
            // operations.
            _tracer = TracerFactory.GetTracerCfg(host);
            _consoleTracer = TracerFactory.GetTracerTormeno(host);

            _cfgComplexService = UrbNetHelper.GetCfgComplex(UrbNetService.Instance);
            _infra = UrbNetService.Instance.CreateService<IInfraDeviceMapService>();

            BrowsedItems = new BindableCollection<CfgPropertyViewModel>();
            SelectedItem = null;
            EditedItems = new BindableCollection<CfgPropertyViewModel>();
            // Falls back to fresh settings when none are stored. Its LastSaveFolder is the
            // starting folder for every open and save dialog below.
            _settigns = _settings.GetAllUserSetting<CfgWindowSettings>(false) ?? new CfgWindowSettings();

            // The broker gets a delegate instead of the collection, so it reads BrowsedItems each
            // time it calls the delegate.
            Broker = new DefaultEventBroker(null, () => this.BrowsedItems);

            // Groups the default view by GroupName. UpdateWeekRef sets its filter on the same
            // default view of this collection.
            CollectionViewSource.GetDefaultView(BrowsedItems).GroupDescriptions.Add(new PropertyGroupDescription(nameof(CfgPropertyViewModel.GroupName)));

            // Each PropertyChangedEvent marks the window as changed through SetStateHasChanges.
            Broker.OnEvent.OfType<PropertyChangedEvent>().Subscribe(SetStateHasChanges);

            // Each PropertyChangedErrorEvent puts the window into the error state with the failing
            // record's title.
            Broker.OnEvent.OfType<PropertyChangedErrorEvent>().Subscribe(UpdateChangedErrorStatus);

            IsBusy = true;
            // The handler changes the view filter, so it runs on the dispatcher. The direct call
            // that follows applies the current user's rights right away.
            _userManager.OnUserChanged.ObserveOnDispatcher().Subscribe(UpdateWeekRef);
            UpdateWeekRef(_userManager.CurrentUser);
            DisplayName = RS.CfgComplexDeviceLink_CfgComplexDeviceLink_Title;
            CanSave = false;
        }

        /// <summary>
        /// Shows all records when the user has ViewWeakConfigPermission. Otherwise it shows only
        /// records whose IsWeekRef is true.
        /// </summary>
        private void UpdateWeekRef(UserInfo userName)
        {
            if (_userManager.Accept("ViewWeakConfigPermission"))
            {
                CollectionViewSource.GetDefaultView(BrowsedItems).Filter = null;
            }
            else
            {
                CollectionViewSource.GetDefaultView(BrowsedItems).Filter = o => ((CfgPropertyViewModel) o).IsWeekRef;
            }

            // Migrate is enabled only when the user has ViewImportConfigPermission. This is
            // re-checked on every user change.
            CanMigrate = _userManager.Accept("ViewImportConfigPermission");
        }
        
        /// <summary>
        /// The error state stays until a later successful edit clears IsErrorState in
        /// SetStateHasChanges, or until the next StartProcess or StopProcess.
        /// </summary>
        private void UpdateChangedErrorStatus(PropertyChangedErrorEvent propertyChangedErrorEvent)
        {
            IsErrorState = true;
            StateMessage = RS.CfgComplexWindowViewModel_UpdateChangedErrorStatus_ + propertyChangedErrorEvent.Info.Title;
        }

        /// <summary>
        /// Clears the busy flag that the constructor set, once the view exists.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            IsBusy = false;
        }

        /// <summary>
        /// Picks a complex type, asking the user only when more than one exists. It then asks for a
        /// path, creates and saves an empty complex there, and reloads it through OpenFile so the
        /// window gets the normal file-loaded state.
        /// </summary>
        public async void CreateNew()
        {
            await CheckCurrentClosed();

            try
            {
                var complexType = CfgComplexRecordInfo.GetCfgTypes();

                KeyValuePair<int, string> type;
                // With a single type there is nothing to choose. An empty type list makes First
                // throw, and the catch below turns that into an error dialog.
                if (complexType.Length > 1)
                {
                    var model = _windowManager.ShowSelectOneDialog(RS.CfgComplexWindowViewModel_CreateNew_Cap, RS.CfgComplexWindowViewModel_CreateNew_Msg, RS.CfgComplexWindowViewModel_CreateNew_Select, RS.CfgComplexWindowViewModel_OpenDevice_CancelButton, complexType.Select(o => new SelectItemModel(o.Value, null, o)).ToArray());

                    // A null model means the user cancelled the selection dialog.
                    if (model == null) return;

                    // Tag holds the KeyValuePair passed as the third argument when each
                    // SelectItemModel was built.
                    type = (KeyValuePair<int, string>) model.Tag;
                }
                else
                {
                    type = complexType.First();
                }

                // The suggested name is the open subject's DisplayName, or the type name when
                // nothing is open, followed by a yyyy-MM-dd-hh-mm-ss timestamp and ".cfg".
                var filePath = _windowManager.ShowSaveFileDialog(RS.CfgComplexWindowViewModel_CreateNew_PathMsg, DefaultExt, DefaultFilter, _settigns.LastSaveFolder,
                    $"{_subject?.DisplayName ?? type.Value} {DateTime.Now:yyyy-MM-dd-hh-mm-ss}.cfg");
                if (filePath == null)
                    return;

                _subject = await _cfgComplexService.CreateNewFile(type.Key, filePath);
                await _subject.Save();
                // Clearing the subject makes CheckCurrentClosed inside OpenFile find nothing open,
                // so it does not prompt about the new empty file.
                _subject = null;

                await OpenFile(filePath);
            }
            catch (Exception error)
            {
                _windowManager.ShowError(RS.CfgComplexWindowViewModel_CreateNew_ErrorCap, RS.CfgComplexWindowViewModel_CreateNew_ErrorMsg, error);
            }
        }

        /// <summary>
        /// File-type filter shared by the open and save dialogs.
        /// </summary>
        private string DefaultFilter = RS.CfgComplexWindowViewModel_DefaultFilter_;

        /// <summary>
        /// A null file name from the dialog means cancel, and nothing changes.
        /// </summary>
        public async Task OpenFile()
        {
            var fileName = _windowManager.ShowOpenFileDialog(RS.CfgComplexWindowViewModel_OpenFile_Title, DefaultFilter, _settigns.LastSaveFolder);
            if (fileName == null)
                return;
            await OpenFile(fileName);
        }


        /// <summary>
        /// Resets the title and the Format and Save buttons, settles the current subject, then
        /// loads the file. Every record becomes a CfgPropertyViewModel owned by this window.
        /// </summary>
        public async Task OpenFile(string fileName)
        {
            try
            {
                DisplayName = RS.CfgComplexDeviceLink_CfgComplexDeviceLink_Title;
                CanFormat = false;
                CanSave = false;
                await CheckCurrentClosed();

                StartProcess(RS.CfgComplexWindowViewModel_OpenFile_BeginCap, RS.CfgComplexWindowViewModel_OpenFile_BeginMsg);
                _subject = await _cfgComplexService.OpenFile(fileName);
                // Both lists are cleared so that no view model of the previous subject stays
                // visible or editable.
                BrowsedItems.Clear();
                EditedItems.Clear();

                BrowsedItems.AddRange(_subject.Records.Select(o => new CfgPropertyViewModel(this, _subject, o)));

                // Puts the window in the file-loaded state: Save stays off until an edit and
                // Reboot is not needed.
                SetStateToJustLoadedFileSource(fileName);

                StopProcess(RS.CfgComplexWindowViewModel_OpenFile_EndProc, false);
            }
            catch (Exception ex)
            {
                _windowManager.ShowError(RS.CfgComplexWindowViewModel_OpenFile_ErrorCap, RS.CfgComplexWindowViewModel_OpenFile_ErrorMsg, ex);
                StopProcess(RS.CfgComplexWindowViewModel_OpenFile_ErrorProc, true);
            }
        }

        /// <summary>
        /// In the two-button box, the first button returns true and opens a file, and the second
        /// returns false and opens a device. A null result, such as closing the box, does nothing.
        /// </summary>
        public async void Open()
        {
            await CheckCurrentClosed();

            var result = _windowManager.ShowMessageBox(RS.CfgComplexWindowViewModel_Open_Cap, RS.CfgComplexWindowViewModel_Open_Msg, MessageBoxIconType.Question, null,
                new MessageBoxButton(RS.CfgComplexWindowViewModel_Open_FromFile, true, false, false),
                new MessageBoxButton(RS.CfgComplexWindowViewModel_Open_FromDevice, false, true, false));

            if (result == true)
            {
                await OpenFile();
            }
            else if (result == false)
            {
                OpenDevice();
            }
        }

        /// <summary>
        /// Offers only devices whose ImplementIfc contains "CFG". The load runs on a long-running
        /// task without being awaited, which is why warning 4014 is suppressed.
        /// </summary>
        private void OpenDevice()
        {
            var device = WindowManagerHelper.ShowOpenDeviceDialog(_windowManager, RS.CfgComplexWindowViewModel_OpenDevice_Cap, o => o.ImplementIfc.Contains("CFG") );
            if (device == null)
                return;
            #pragma warning disable 4014
            Task.Factory.StartNew(() =>
              {
                  OpenDevice(device);
              }, TaskCreationOptions.LongRunning);
            #pragma warning restore 4014
        }
        
        private bool _canFormat;
        
        /// <summary>
        /// Turned on only after a device opens successfully. Opening a file or migrating turns it
        /// off.
        /// </summary>
        public bool CanFormat
        {
            get
            {
                return _canFormat;
            }
            set
            {
                if (value == _canFormat) return;
                _canFormat = value;
                NotifyOfPropertyChange(() => CanFormat);
            }
        }

        /// <summary>
        /// Does nothing unless the current subject is a device. It looks up that device's
        /// DeviceInfo by DevicePath and formats it on a long-running task, and InternalFormat
        /// reopens the device afterwards.
        /// </summary>
        public async void Format()
        {
            if (_subject is ICfgComplexDevice device)
            {
                var info = await UrbNetHelper.GetMap(UrbNetService.Instance).GetDevice(device.DevicePath);
                #pragma warning disable 4014
                Task.Factory.StartNew(() =>
                  {
                      InternalFormat(info);
                  }, TaskCreationOptions.LongRunning);
                #pragma warning restore 4014
            }
        }

        private readonly TormenoTracer _consoleTracer;

        /// <summary>
        /// Logs the plugin start, loads the device's complex, rebuilds both lists, sets the device
        /// state and a title built from the device's full name. Each known failure has its own
        /// recovery.
        /// </summary>
        public async void OpenDevice(DeviceInfo device)
        {
            try
            {
                await _consoleTracer.PluginStart(_userManager.CurrentUser.UserName, device.VirtualPath, DisplayName);

                StartProcess(RS.CfgComplexWindowViewModel_OpenFile_BeginCap, RS.CfgComplexWindowViewModel_OpenDevice_Msg);
                _subject = await _cfgComplexService.OpenDevice(device.VirtualPath);
                BrowsedItems.Clear();
                EditedItems.Clear();

                BrowsedItems.AddRange(_subject.Records.Select(o => new CfgPropertyViewModel(this, _subject, o)));

                SetStateToJustLoadedDeviceSource(device);

                StopProcess(RS.CfgComplexWindowViewModel_OpenFile_EndProc, false);
                // CanSave is set to false after SetStateToJustLoadedDeviceSource set it to true,
                // so a freshly loaded device has nothing to save until an edit.
                CanFormat = true;
                CanSave = false;

                // Blocks on Result until the infrastructure full name is available.
                var fullName = _infra.GetDeviceFullName(device.VirtualPath).Result;

                // For example, full-name parts {"A","B"} give the title "A.B". A null name falls
                // back to the device's DisplayName.
                var title = fullName == null ? device.DisplayName : string.Join(".", fullName) ;
                

                // Overrides the title that the SubjectName setter wrote in
                // SetStateToJustLoadedDeviceSource.
                DisplayName = $"{RS.CfgComplexDeviceLink_CfgComplexDeviceLink_Title}: {title}";
            }

            catch (CfgWrongRepoTypeException)
            {
                // The device holds a repository of another type. The window shows a warning and
                // drops to the no-source state.
                _windowManager.ShowMessageBox(RS.CfgComplexWindowViewModel_OpenDevice_WrongRepoErrorCap, RS.CfgComplexWindowViewModel_OpenDevice_WrongRepoMsg, MessageBoxIconType.Warning,
                    new MessageBoxButton<bool>(RS.CfgComplexWindowViewModel_OpenDevice_CancelButton, false, true, true));
                SetStateToNoSource();
                StopProcess(RS.CfgComplexWindowViewModel_OpenDevice_ErrorMsg, true);
            }
            catch (CfgWrongRepoHashException)
            {
                // The busy state is cleared before the question so that the window is not shown as
                // busy while it waits for an answer.
                StopProcess(RS.CfgComplexWindowViewModel_OpenDevice_NeedFormatMsg, true);
                if (_windowManager.ShowMessageBox(RS.CfgComplexWindowViewModel_OpenDevice_DlgCap, RS.CfgComplexWindowViewModel_OpenDevice_FormatMsg, MessageBoxIconType.Warning,
                    new MessageBoxButton<bool>(RS.CfgComplexWindowViewModel_OpenDevice_StartBtn, true, false, false),
                    new MessageBoxButton<bool>(RS.CfgComplexWindowViewModel_OpenDevice_CancelButton, false, true, true)) == true)
                {
                    // Formatting is awaited. On success InternalFormat opens the device again,
                    // which repeats this whole load.
                    await Task.Factory.StartNew(() =>
                    {
                        InternalFormat(device);
                    }, TaskCreationOptions.LongRunning);
                }
                else
                {
                    // Declining to format leaves the window with no usable source.
                    SetStateToNoSource();
                    StopProcess(RS.CfgComplexWindowViewModel_OpenDevice_ErrorMsg, true);
                }
            }
            catch (CfgBuildRecordException error)
            {
                _windowManager.ShowError(RS.CfgComplexWindowViewModel_OpenDevice_Error, RS.CfgComplexWindowViewModel_OpenDevice_BuildError, error);
                SetStateToNoSource();
                StopProcess(RS.CfgComplexWindowViewModel_OpenDevice_BuildProc, true);
            }
            catch (Exception error)
            {
                // Unlike the other catches, this one keeps the current Can* flags.
                _windowManager.ShowError(RS.CfgComplexWindowViewModel_OpenFile_ErrorCap, RS.CfgComplexWindowViewModel_OpenDevice_Error, error);
                StopProcess(RS.CfgComplexWindowViewModel_OpenDevice_BuildProc, true);
            }
        }

        /// <summary>
        /// Creates a new complex on the device at its VirtualPath. On failure it shows an error and
        /// returns without reopening. On success it reopens the device through OpenDevice.
        /// </summary>
        private async void InternalFormat(DeviceInfo device)
        {
            try
            {
                StartProcess(RS.CfgComplexWindowViewModel_InternalFormat_Formatting, RS.CfgComplexWindowViewModel_InternalFormat_Beacon_Formatting);
                await _cfgComplexService.CreateNewDevice(device.VirtualPath);
            }
            catch (Exception error)
            {
                StartProcess(RS.CfgComplexWindowViewModel_InternalFormat_Formatting, RS.CfgComplexWindowViewModel_InternalFormat_Beacon_Formatting);
                _windowManager.ShowError(RS.CfgComplexWindowViewModel_InternalFormat_ErrorCap, RS.CfgComplexWindowViewModel_InternalFormat_ErrorMsg, error);
                return;
            }
            finally
            {
                // The finally block also runs on the early return in the catch, so the busy flag
                // is cleared on both paths.
                StopProcess(RS.CfgComplexWindowViewModel_InternalFormat_Formatting, false);
            }

            OpenDevice(device);
        }

        /// <summary>
        /// Asks for the file before settling the current subject, so cancelling the dialog leaves
        /// everything untouched. The restored complex is then shown like an opened file.
        /// </summary>
        public async void Migrate()
        {
            var fileName = _windowManager.ShowOpenFileDialog(RS.CfgComplexWindowViewModel_OpenFile_Title, DefaultFilter, _settigns.LastSaveFolder);
            if (fileName == null)
                return;

            try
            {
                CanFormat = false;
                await CheckCurrentClosed();
                _windowManager.ShowInfo(RS.CfgComplexWindowViewModel_Migrate_Restore_from_file, RS.CfgComplexWindowViewModel_Migrate_Restore_from_file_details);

                // The service fills this through the callback. The info dialog below reads it
                // after the awaited call returns, and a null value there would throw into the
                // catch.
                RestoreFromFileInfo fileRestoreInfo = null; 
                _subject = await _cfgComplexService.RestoreFromFile(fileName, o => fileRestoreInfo = o);
                _windowManager.ShowInfo(RS.CfgComplexWindowViewModel_Migrate_Restore_from_file, fileRestoreInfo.ToString());

                BrowsedItems.Clear();
                EditedItems.Clear();

                BrowsedItems.AddRange(_subject.Records.Select(o => new CfgPropertyViewModel(this, _subject, o)));

                // The restored subject takes the file state, so Save stays off until an edit.
                SetStateToJustLoadedFileSource(fileName);

                StopProcess(RS.CfgComplexWindowViewModel_OpenFile_EndProc, false);
            }
            catch (Exception ex)
            {
                _windowManager.ShowError(RS.CfgComplexWindowViewModel_OpenFile_ErrorCap, RS.CfgComplexWindowViewModel_OpenFile_ErrorMsg, ex);
                StopProcess(RS.CfgComplexWindowViewModel_OpenFile_ErrorProc, true);
            }
        }

        /// <summary>
        /// Backs CanMigrate and is set from the user's rights in UpdateWeekRef.
        /// </summary>
        private bool _canImport;

        public bool CanMigrate
        {
            get { return _canImport; }
            set
            {
                if (value == _canImport) return;
                _canImport = value;
                NotifyOfPropertyChange(() => CanMigrate);
            }
        }

        /// <summary>
        /// The UI entry point. SaveCore returns a Task so that CheckCurrentClosed can await a save.
        /// </summary>
        public async void Save()
        {
            await SaveCore();
        }

        /// <summary>
        /// Asks about a reboot only when an edit needs one. Choosing Reload gives true, and Cancel
        /// gives null, which returns before anything is logged or written. With NeedReboot false,
        /// reboot stays false and a plain save runs.
        /// </summary>
        private async Task SaveCore()
        {
            try
            {
                bool? reboot = false;
                if (NeedReboot)
                {
                    reboot = _windowManager.ShowMessageBox(RS.CfgComplexWindowViewModel_Save_NeedReloadCap, RS.CfgComplexWindowViewModel_Save_NeedReloadMsg, MessageBoxIconType.Question,
                        new MessageBoxButton<bool?>(RS.CfgComplexWindowViewModel_Save_ReloadButton, true, true, false),
                        new MessageBoxButton<bool?>(RS.CfgComplexWindowViewModel_OpenDevice_CancelButton, null, false, true));
                }


                if (reboot == null)
                    return;
                StartProcess(RS.CfgComplexWindowViewModel_Save_ProcessCap, RS.CfgComplexWindowViewModel_Save_ProcessMsg);
                // The save is logged before it is written, and only for device subjects.
                await LogCfgSave();
                await _subject.Save();

                // A reboot needs both the user's consent and a device subject. A file subject is
                // only saved.
                if (reboot == true && _subject is ICfgComplexDevice)
                    await ((ICfgComplexDevice) _subject).Reboot();
             
                // Clears HasChanges, NeedReboot and CanSave together, so a second Save has nothing
                // to do until the next edit.
                SetStateNoChanges();
                StopProcess(RS.CfgComplexWindowViewModel_Save_EndProcess, false);
            }
            catch (Exception error)
            {
                _windowManager.ShowError(RS.CfgComplexWindowViewModel_Save_ErrorCap, RS.CfgComplexWindowViewModel_Save_ErrorMsg, error);
                StopProcess(RS.CfgComplexWindowViewModel_Save_ErrorMsg, true);
            }
        }

        /// <summary>
        /// Uses the same two-button pattern as Open: true copies to a file, false copies to a
        /// device, and null does nothing.
        /// </summary>
        public void SaveAs()
        {
            var result = _windowManager.ShowMessageBox(RS.CfgComplexWindowViewModel_SaveAs_Cap, RS.CfgComplexWindowViewModel_SaveAs_Msg, MessageBoxIconType.Question, null,
                new MessageBoxButton(RS.CfgComplexWindowViewModel_Open_FromFile, true, false, false),
                new MessageBoxButton(RS.CfgComplexWindowViewModel_Open_FromDevice, false, true, false));

            if (result == true)
            {
                SaveAsFile();
            }
            else if (result == false)
            {
                SaveAsDevice();
            }
        }

        /// <summary>
        /// Offers only devices whose ImplementIfc contains "CFG", just as OpenDevice does.
        /// </summary>
        private void SaveAsDevice()
        {
            var device = WindowManagerHelper.ShowOpenDeviceDialog(_windowManager, RS.CfgComplexWindowViewModel_OpenDevice_Cap, o => o.ImplementIfc.Contains("CFG"));
            if (device == null)
                return;

            SaveAsDevice(device);
        }


        /// <summary>
        /// Opens the target device's complex, logs the copy with source and target names, copies
        /// the current subject into it and saves the target. It then loads that device as the
        /// current subject.
        /// </summary>
        private async void SaveAsDevice(DeviceInfo device)
        {
            try
            {
                StartProcess(RS.CfgComplexWindowViewModel_SaveAsDevice_CopyCap, RS.CfgComplexWindowViewModel_SaveAsDevice_CoptMsg);
                var dev = await _cfgComplexService.OpenDevice(device.VirtualPath);
                await _consoleTracer.CfgComplexCopy(_userManager.CurrentUser.UserName, device.VirtualPath, _subject.DisplayName,
                    dev.DisplayName);
                await _cfgComplexService.Copy(_subject, dev);
                await dev.Save();
                // OpenDevice is not awaited. It returns at its first await, and it sets its own
                // busy and status flags as it goes on.
                OpenDevice(device);
                StopProcess(RS.CfgComplexWindowViewModel_SaveAsDevice_EndProc, false);
            }
            catch (Exception error)
            {
                _windowManager.ShowError(RS.CfgComplexWindowViewModel_SaveAsDevice_ProcErrorCap, RS.CfgComplexWindowViewModel_SaveAsDevice_ProcErrorMsg, error);
                StopProcess(RS.CfgComplexWindowViewModel_SaveAsDevice_ProcErrorMsg, true);
            }
        }

        /// <summary>
        /// Writes a copy of the current subject into a new file of the same type, then opens that
        /// file as the current subject.
        /// </summary>
        private async void SaveAsFile()
        {
            try
            {
                string path = _windowManager.ShowSaveFileDialog(RS.CfgComplexWindowViewModel_SaveAsFile_DlgCap, DefaultExt, DefaultFilter, _settigns.LastSaveFolder);

                if (path == null)
                    return;

                // An existing file at the chosen path is deleted first, so CreateNewFile starts
                // from nothing instead of reusing old content.
                if (File.Exists(path))
                    File.Delete(path);

                // Remembers the folder so later dialogs start there.
                _settigns.LastSaveFolder = Path.GetDirectoryName(path);

                StartProcess(RS.CfgComplexWindowViewModel_Save_ProcessCap, RS.CfgComplexWindowViewModel_SaveAsFile_ProcMsg);

                // Card.Tag is passed in the same position as the type key in CreateNew, so the new
                // file gets the subject's type.
                var file = await _cfgComplexService.CreateNewFile(_subject.Card.Tag, path);

                await _consoleTracer.CfgComplexCopy(_userManager.CurrentUser.UserName, null, _subject.DisplayName,
                    file.DisplayName);
                await _cfgComplexService.Copy(_subject, file);
                await file.Save();
                // OpenFile calls CheckCurrentClosed first, so unsaved edits on the source subject
                // are offered for saving before the new file replaces it.
                await OpenFile(path);

                StopProcess(RS.CfgComplexWindowViewModel_SaveAsDevice_EndProc, false);
            }
            catch (Exception error)
            {
                _windowManager.ShowError(RS.CfgComplexWindowViewModel_SaveAsFile_ErrorCap, RS.CfgComplexWindowViewModel_SaveAsFile_ErrorMsg, error);
                StopProcess(RS.CfgComplexWindowViewModel_SaveAsFile_ErrorMsg, true);
            }
        }

        /// <summary>
        /// Asks the service for a text rendering of the subject and writes it to the chosen path.
        /// </summary>
        public async void Print()
        {
            try
            {
                StartProcess(RS.CfgComplexWindowViewModel_Print_procCap, RS.CfgComplexWindowViewModel_Print_ProcMsg);
                string path = _windowManager.ShowSaveFileDialog(RS.CfgComplexWindowViewModel_Print_DlgName, initialDirectory: _settigns.LastSaveFolder);
                // A cancelled dialog returns from inside the try, and the finally block still
                // clears the busy flag set above.
                if (path == null)
                    return;

                var text = await _cfgComplexService.Print(_subject);
                // WriteAllText replaces any existing file at the path.
                File.WriteAllText(path, text);

                StopProcess(RS.CfgComplexWindowViewModel_Print_EndProcMsg, false);
            }
            catch (Exception ex)
            {
                _windowManager.ShowError(RS.CfgComplexWindowViewModel_Print_Title, RS.CfgComplexWindowViewModel_Print_Msg, ex);
                StopProcess(RS.CfgComplexWindowViewModel_Print_Msg, true);
            }
            finally
            {
                StopProcess(null, false);
            }
        }

        /// <summary>
        /// Pins nothing and checks nothing. Adding an item that is already in the list gives a
        /// second entry.
        /// </summary>
        public void AddToFavorite(CfgPropertyViewModel prop)
        {
            EditedItems.Add(prop);
        }

        /// <summary>
        /// Removes the first occurrence. An item that is not in the list is ignored.
        /// </summary>
        public void CloseItem(CfgPropertyViewModel prop)
        {
            EditedItems.Remove(prop);
        }

        #region State

        private string _subjectName;
        private bool _isBusy;
        private readonly IWindowManager _windowManager;
        private readonly IUserSettingsProvider _settings;
        private readonly IAuthService _userManager;
        /// <summary>
        /// The loaded complex. It is null until something is loaded, and CreateNew sets it back to
        /// null. SetStateToNoSource does not clear it.
        /// </summary>
        private ICfgComplex _subject;
        private bool _hasChanges;
        private bool _canSave;
        private bool _canSaveAs;
        private bool _canPrint;
        private bool _needReboot;
        private string _stateMessage;
        private bool _isErrorState;
        private readonly CfgTracer _tracer;
        private readonly ICfgComplexService _cfgComplexService;
        /// <summary>
        /// Window settings, separate from the _settings provider that loaded them.
        /// </summary>
        private CfgWindowSettings _settigns;
        /// <summary>
        /// Used only to build the device title in OpenDevice.
        /// </summary>
        private IInfraDeviceMapService _infra;

        /// <summary>
        /// Also updates IsNotBusy, so bindings that need the inverse flag stay in step.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value.Equals(_isBusy)) return;
                _isBusy = value;
                IsNotBusy = !value;
                NotifyOfPropertyChange(() => IsBusy);

            }
        }

        public bool IsNotBusy
        {
            get { return _isNotBusy; }
            set
            {
                if (value == _isNotBusy) return;
                _isNotBusy = value;
                NotifyOfPropertyChange(() => IsNotBusy);
            }
        }


        /// <summary>
        /// Only the message reaches StateMessage. Any earlier error state is cleared.
        /// </summary>
        private void StartProcess(string caption, string message)
        {
            IsBusy = true;
            StateMessage = message;
            IsErrorState = false;
        }

        /// <summary>
        /// StateMessage is always cleared, whatever message is passed. Only isError is kept, as
        /// IsErrorState.
        /// </summary>
        private void StopProcess(string message, bool isError)
        {
            IsBusy = false;
            StateMessage = null;
            IsErrorState = isError;
        }

        /// <summary>
        /// For example, the file "C:\cfg\a.cfg" gives the subject name "a.cfg", and through the
        /// SubjectName setter also the window title.
        /// </summary>
        private void SetStateToJustLoadedFileSource(string fileName)
        {
            SubjectName = Path.GetFileName(fileName);
            HasChanges = false;
            CanSave = false;
            CanSaveAs = true;
            CanPrint = true;
            NeedReboot = false;
        }

        /// <summary>
        /// Turns off every command that needs a subject.
        /// </summary>
        private void SetStateToNoSource()
        {
            SubjectName = null;
            CanPrint = false;
            CanSave = false;
            CanSaveAs = false;
            HasChanges = false;
            NeedReboot = false;
        }

        /// <summary>
        /// For example, InfraPath {"X","Y"} with InfraTitle "Z" gives "X.Y.Z". Without an
        /// InfraTitle the name is the VirtualPath, a dot, and the DisplayName. HasChanges and
        /// NeedReboot are left as they are.
        /// </summary>
        private void SetStateToJustLoadedDeviceSource(DeviceInfo info)
        {
            SubjectName = info.InfraTitle != null ? string.Join(".", info.InfraPath) + "." + info.InfraTitle : info.VirtualPath + "." + info.DisplayName;
            CanPrint = true;
            CanSave = true;
            CanSaveAs = true;
        }

        /// <summary>
        /// Any edit enables Save. Only edits to records flagged IsReload on a device subject
        /// require a reboot on save. The edit is logged for devices.
        /// </summary>
        private void SetStateHasChanges(PropertyChangedEvent ev)
        {
            HasChanges = true;
            CanSave = true;
            if (ev.Info.IsReload && _subject is ICfgComplexDevice)
            {
                NeedReboot = true;
            }
            IsErrorState = false;

            LogPropertyChanged(ev);
        }

        /// <summary>
        /// Called after a successful save to return to the unchanged state.
        /// </summary>
        private void SetStateNoChanges()
        {
            HasChanges = false;
            NeedReboot = false;
            CanSave = false;
        }


        /// <summary>
        /// This setter and the ones below skip unchanged values, so no extra change notifications
        /// are raised.
        /// </summary>
        public bool IsErrorState
        {
            get { return _isErrorState; }
            set
            {
                if (value.Equals(_isErrorState)) return;
                _isErrorState = value;
                NotifyOfPropertyChange(() => IsErrorState);
            }
        }

        public string StateMessage
        {
            get { return _stateMessage; }
            set
            {
                if (value == _stateMessage) return;
                _stateMessage = value;
                NotifyOfPropertyChange(() => StateMessage);
            }
        }

        /// <summary>
        /// Also rewrites DisplayName, so the title follows the subject. A null value leaves nothing
        /// after the colon.
        /// </summary>
        public string SubjectName
        {
            get { return _subjectName; }
            set
            {
                if (value == _subjectName) return;
                _subjectName = value;
                NotifyOfPropertyChange(() => SubjectName);
                DisplayName = $"{RS.CfgComplexDeviceLink_CfgComplexDeviceLink_Title}: {value}";
            }
        }

        /// <summary>
        /// CanSave follows HasChanges only when HasChanges actually changes. That is why the state
        /// helpers also set CanSave themselves.
        /// </summary>
        public bool HasChanges
        {
            get { return _hasChanges; }
            set
            {
                if (value.Equals(_hasChanges)) return;
                _hasChanges = value;
                NotifyOfPropertyChange(() => HasChanges);
                CanSave = HasChanges;
            }
        }

        public bool CanSave
        {
            get { return _canSave; }
            set
            {
                if (value.Equals(_canSave)) return;
                _canSave = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public bool CanSaveAs
        {
            get { return _canSaveAs; }
            set
            {
                if (value.Equals(_canSaveAs)) return;
                _canSaveAs = value;
                NotifyOfPropertyChange(() => CanSaveAs);
            }
        }

        public bool CanPrint
        {
            get { return _canPrint; }
            set
            {
                if (value.Equals(_canPrint)) return;
                _canPrint = value;
                NotifyOfPropertyChange(nameof(CanPrint));
            }
        }

        /// <summary>
        /// Set only by SetStateHasChanges and cleared when the subject is saved or loaded from a
        /// file. SaveCore reads it to decide whether to ask about a reboot.
        /// </summary>
        public bool NeedReboot
        {
            get { return _needReboot; }
            set
            {
                if (value.Equals(_needReboot)) return;
                _needReboot = value;
                NotifyOfPropertyChange(() => NeedReboot);
            }
        }

        #endregion

        #region Browsed

        /// <summary>
        /// The grouping and filter were set up on this collection's default view. Assigning a new
        /// collection would not carry them over.
        /// </summary>
        public BindableCollection<CfgPropertyViewModel> BrowsedItems { get; set; }


        private CfgPropertyViewModel _selectedItem;

        /// <summary>
        /// Selecting an item replaces the last tab unless that tab is pinned, so one unpinned tab
        /// acts as a preview. For example, [A pinned, B] plus selecting C gives [A, C].
        /// </summary>
        public CfgPropertyViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (Equals(value, _selectedItem)) return;
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);

                if (_selectedItem != null)
                {
                    if (EditedItems.Count != 0 && !EditedItems[EditedItems.Count - 1].IsPined)
                        EditedItems.RemoveAt(EditedItems.Count - 1);

                    EditedItems.Add(_selectedItem);
                    #pragma warning disable 4014
                    // The item refreshes on a background task. Selection does not wait for it.
                    Task.Factory.StartNew(() => _selectedItem.Update());
                    #pragma warning restore 4014
                }
            }
        }

        /// <summary>
        /// The open editor tabs, fed by selection and AddToFavorite.
        /// </summary>
        public BindableCollection<CfgPropertyViewModel> EditedItems { get; set; }
        #endregion

        /// <summary>
        /// Returns at once when nothing is open or nothing has changed. If the user answers No, a
        /// device's changes are rolled back, and a file subject is simply left as it is.
        /// </summary>
        private async Task CheckCurrentClosed()
        {
            if (_subject == null)
                return;

            if (HasChanges)
            {
                if (_windowManager.AskUserYesNo(RS.CfgComplexWindowViewModel_CheckCurrentClosed_Cap, RS.CfgComplexWindowViewModel_CheckCurrentClosed_Msg, MessageBoxIconType.Question))
                {
                    // If the user chooses Yes, the save is awaited before the caller continues.
                    await SaveCore();
                }
                else if (_subject is ICfgComplexDevice)
                {
                    await ((ICfgComplexDevice) _subject).Rollback();
                }
            }
        }

        /// <summary>
        /// Fire-and-forget from SetStateHasChanges. It logs only for device subjects, with the
        /// record's path parts joined by ".".
        /// </summary>
        private async void LogPropertyChanged(PropertyChangedEvent ev)
        {
            if (_subject is ICfgComplexDevice device)
            {
                await _tracer.ComplexFolderUpdateRecord(_userManager.CurrentUser.UserName, device.DevicePath, ev.Info.ParamName, string.Join(".", ev.Info.Path));
            }
        }

        /// <summary>
        /// Awaited by SaveCore before the save itself.
        /// </summary>
        private async Task LogCfgSave()
        {
            if (_subject is ICfgComplexDevice device)
            {
                await _tracer.ComplexFolderApply(_userManager.CurrentUser.UserName, device.DevicePath);
            }
        }

        /// <summary>
        /// Returns to the shell and then asks this screen to close.
        /// </summary>
        public void OpenShell()
        {
            IoC.Get<IWindowManager>().BackToShell();
            TryClose(null);
        }

        /// <summary>
        /// Settles pending changes and returns to the shell. It then always allows closing, so the
        /// window never vetoes a close.
        /// </summary>
        public override async void CanClose(Action<bool> callback)
        {
            await CheckCurrentClosed();
            _windowManager.BackToShell();

            callback(true);
        }

       /// <summary>
       /// Carries record edit and error events from the property view models to the handlers
       /// subscribed in the constructor.
       /// </summary>
       public IEventBroker Broker { get; private set; }

    }
}
