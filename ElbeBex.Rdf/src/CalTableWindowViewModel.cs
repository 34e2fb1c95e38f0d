/*
 * Backs a window that edits up to 16 calibration tables. The tables are loaded from a file or a
 * device through one working ICalibrationDataSource held in _driver, then written back to it or
 * exported to another file or device. Each table is a CalibrationTableViewModel in Items, numbered
 * by its position, and _isChanged marks per slot which tables a save to the working source must
 * write; exports elsewhere write all 16 slots, padded with empty tables. Reads and writes run on a
 * long-running task that drives a progress dialog hosted on the view, so work that needs the
 * dialog waits for OnViewReady. User edits arrive as TableChangedByUserEvent through Broker, and
 * saving to the working source clears the flags and publishes TablesSavedEvent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Caliburn.Micro;
using MahApps.Metro.Controls.Dialogs;
using Net.Services;
using Net.Services.Rdf;
using ElbeBex.Core.Extentions;
using ElbeBex.DeviceBrowser;
using ElbeBex.Rdf.View.AngleCalibrationTable;
using ElbeBex.View;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;


namespace ElbeBex.Rdf
{
    /// <summary>
    /// MEF builds a separate instance for every import. The Caliburn conductor keeps the table view
    /// models in Items with at most one of them active.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CalTableWindowViewModel : Conductor<CalibrationTableViewModel>.Collection.OneActive, IEventable
    {
        /// <summary>
        /// Sets the length of _isChanged, the number of slots GetAllCalibrationTables pads up to,
        /// and the cap in AddNewTable.
        /// </summary>
        private const int TableCount = 16;
        /// <summary>
        /// Used by every CalibTableHelper factory call to open a file or device, and by Init to
        /// look the device up by virtual path.
        /// </summary>
        private readonly IUrbHost _host;
        private bool _hasChanges;
        /// <summary>
        /// The working source that tables are read from and that SaveTables writes to. While it is
        /// null, as after MakeNewCalibrationTables, SaveTables goes to ExportToFile instead.
        /// </summary>
        private ICalibrationDataSource _driver;
        private string _progressMessage;
        private bool _isInProgress;
        /// <summary>
        /// Holds work queued before the view exists. OnViewReady pops it, so several queued actions
        /// run newest first.
        /// </summary>
        private readonly ConcurrentStack<Action> _executeWhenViewLoaded = new ConcurrentStack<Action>();
        /// <summary>
        /// Set in OnViewReady. SaveTables, SaveTablesAsync and UpdateTables return without doing
        /// anything while it is null, because their progress dialogs are shown on this window.
        /// </summary>
        private CalTableWindowView _wnd;
        private string _windowTitle;
        /// <summary>
        /// Indexed by slot number, 0 to 15, not by the position of an item in Items. Reading gaps,
        /// user edits, deletes, pastes and new tables set entries; SetHasSaved and the start of
        /// each read clear them. GetModifiedCalibrationTables turns the set entries into the list
        /// to write.
        /// </summary>
        private bool[] _isChanged = new bool[TableCount];
        /// <summary>
        /// Set by CopyTable and consumed by PasteTable; while it is null there is nothing to paste.
        /// </summary>
        private CalibrationTable _clipboard;
        private CalibrationTableViewModel _selectedItem;
        /// <summary>
        /// MEF calls this constructor and supplies the IUrbHost.
        /// </summary>
        [ImportingConstructor]

        #region .ctor
        public CalTableWindowViewModel(IUrbHost host)
        {
            // The broker gets a delegate that returns Items when called, not a snapshot of the
            // current items.
            Broker = new DefaultEventBroker(null, () => Items);
            // Each user edit marks the event's TableNumber in _isChanged, so that number has to
            // lie in 0..15.
            Broker.OnEvent.OfType<TableChangedByUserEvent>().Subscribe(SetHasChanges);
            _host = host;
            _isInProgress = false;

            WindowTitle = CalibrationRS.CalTableWindowViewModel_WinpdowTitle_CalibrationTables;
            SetValueToFalse(ref _isChanged);
            _clipboard = null;
        }
        #endregion

        /// <summary>
        /// View whenReady
        /// </summary>
        protected override void OnViewReady(object view)
        {
            base.OnViewReady(view);

            var wnd = view as CalTableWindowView;
            _wnd = wnd;

            // Runs every action queued before the view was ready. Each one can now show its
            // progress dialog on _wnd.
            while (!_executeWhenViewLoaded.IsEmpty)
            {
                Action action;
                if (_executeWhenViewLoaded.TryPop(out action))
                {
                    // The action Init queued is an async lambda passed as an Action, so this call
                    // returns at its first await. The lambda shows its own errors.
                    action();
                }
            }
        }


        #region properties

        /// <summary>
        /// Заголовок окна
        /// </summary>
        public string WindowTitle
        {
            get { return _windowTitle; }
            set
            {
                if (value == _windowTitle) return;
                _windowTitle = value;
                NotifyOfPropertyChange(() => WindowTitle);
            }
        }
        /// <summary>
        /// Инициализация DataSource 
        /// </summary>
        public async Task Init(string virtualPath, int vid)
        {
            // Init doesn't rethrow: failures are shown in an error dialog, and the returned task
            // completes normally.
            try
            {
                var d = _host.GetMap().GetDevice(virtualPath);
                // When the map has no device at that path, the title becomes null.
                WindowTitle = d?.DisplayName;
                var driver = await CalibTableHelper.GetRdf734CalibrationFromDeviceByMem(_host, virtualPath, vid);
                _driver = driver;
                // The read is deferred because UpdateTables needs _wnd for its progress dialog. It
                // runs only if this push happens before OnViewReady empties the stack.
                _executeWhenViewLoaded.Push(async () =>
                {
                    try
                    {
                        await UpdateTables();
                    }
                    catch (Exception ex)
                    {
                        IoC.Get<IWindowManager>().ShowError(CalibrationRS.CalTableWindowViewModel_Init_TablesEditorLoadedError, ex.Message, ex);
                    }
                });
            }
            catch (Exception ex)
            {
                IoC.Get<IWindowManager>().ShowError(CalibrationRS.CalTableWindowViewModel_Init_TablesEditorLoadedError, ex.Message, ex);
            }

        }
        /// <summary>
        /// Выбранная таблица
        /// </summary>
        public CalibrationTableViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Calls Update only when the selection really changes, so setting the same item
                // again does nothing.
                if (Equals(value, _selectedItem)) return;
                _selectedItem = value;

                // Nothing is updated when the selection is cleared to null.
                _selectedItem?.Update();
                NotifyOfPropertyChange(() => SelectedItem);
            }
        }
        #endregion


        /// <summary>
        /// Метод для обработки комманды загрузки таблиц из файла
        /// </summary>
        public async void OpenFile()
        {
            // A cancelled dialog gives a blank path, which the next check turns into a plain
            // return.
            var filePath = IoC.Get<IWindowManager>().ShowOpenFileDialog(
                CalibrationRS.CalTableWindowViewModel_SaveFileDialog,
                 CalibrationRS.CalTableWindowViewModel_ExportToFile_File_Microsoft_Excel___csv);

                if (filePath.IsNullOrWhiteSpace())
                    return;

            // The title changes before loading; the catch below restores the default title if the
            // load fails.
            WindowTitle =
                string.Format(CalibrationRS.CalTableWindowViewModel_WindowTitle_File_FileName, Path.GetFileName(filePath));
            try
            {
                // The previous tables are saved to the old source, not to the new file, before the
                // switch. They are cleared whether the user answers yes or no, so unsaved edits
                // are dropped when the user declines.
                if (HasChanges && Items.Any())
                {
                    if (IoC.Get<IWindowManager>().AskUserYesNo(CalibrationRS.CalTableWindowViewModel_SaveDialog, CalibrationRS.CalTableWindowViewModel_SaveChangesQuestion))
                    {
                        await SaveTables();
                    }
                    this.Items.Clear();
                }

                // Reopening the file that is already loaded returns here while its tables are still
                // shown. If they were cleared after the save prompt, the file is read again.
                if (_driver != null && filePath == _driver.GetPath() && Items.Any()) return;

                // Auto lets the helper pick the table format from the file itself. UpdateTables
                // then rebuilds Items from the new source.
                _driver = CalibTableHelper.GetRdf734CalibrationFromFile(_host, filePath, version: TableFormatVersion.Auto);
                await UpdateTables();
            }
            catch (Exception ex)
            {
                WindowTitle = CalibrationRS.CalTableWindowViewModel_WinpdowTitle_CalibrationTables;
                IoC.Get<IWindowManager>().ShowError(CalibrationRS.CalTableWindowViewModel_OpenDevice_TablesLoadedError, ex.Message, ex);
            }
        }

        /// <summary>
        /// Метод для обработки комманды загрузки таблиц из устройства
        /// </summary>
        public async void OpenDevice()
        {
            // A null DeviceInfo means the picker was cancelled.
            var device = IoC.Get<IWindowManager>().ShowOpenDeviceDialog(CalibrationRS.CalTableWindowViewModel_OpenDeviceDialog);
            if (device == null) return;
            try
            {
                // Same save prompt and clearing as in OpenFile. The old tables go to the old
                // source first.
                if (HasChanges && Items.Any())
                {
                    if (IoC.Get<IWindowManager>().AskUserYesNo(CalibrationRS.CalTableWindowViewModel_SaveDialog, CalibrationRS.CalTableWindowViewModel_SaveChangesQuestion))
                    {
                        await SaveTables();
                    }
                    this.Items.Clear();
                }

                // Compares the device's virtual path with the current source's path, so reopening
                // the device whose tables are still shown does nothing.
                if (_driver != null && device.VirtualPath == _driver.GetPath() && Items.Any()) return;

                var driver = await CalibTableHelper.GetRdf734CalibrationFromDevice(_host, device.VirtualPath);

                // A null source is reported with the unsupported-version message. In that case
                // _driver and the title stay unchanged.
                if (driver != null)
                {
                    _driver = driver;
                    WindowTitle =
                        string.Format(CalibrationRS.CalTableWindowViewModel_WindowTitle_Device_DeviceName,device.DisplayName);
                    await UpdateTables();
                }
                else
                {
                    IoC.Get<IWindowManager>().ShowError("", CalibrationRS.CalTableWindowViewModel_OpenDevice_RDF_Version_Not_Support_CalibrationTableRead);
                }

            }
            catch (Exception ex)
            {
                WindowTitle = CalibrationRS.CalTableWindowViewModel_WinpdowTitle_CalibrationTables;
                IoC.Get<IWindowManager>().ShowError(CalibrationRS.CalTableWindowViewModel_OpenDevice_TablesLoadedError, ex.Message, ex);
            }
        }

        /// <summary>
        /// Метод для обработки комманды записи таблиц
        /// </summary>
        public async Task SaveTables()
        {
            // With nothing flagged, or no view to host the progress dialog, nothing is written.
            if (!HasChanges) return;
            if (_wnd == null) return;
            // New tables have no source, so saving them becomes a file export that asks for the
            // format and path.
            if (_driver == null)
            {
                await ExportToFile();
                return;
            }
            
            // Collected before the background task starts, so the write uses the flags as they
            // stand now.
            var tables = GetModifiedCalibrationTables();

            var progressView =
                await DialogManager.ShowProgressAsync(_wnd, CalibrationRS.CalTableWindowViewModel_ProgressViewTitle_Save, "");
            // The write blocks a long-running worker with Wait, and the callback updates the
            // dialog. For slot 3 of 16 it shows the message for table 3, progress 4 and maximum
            // 16.
            await Task.Factory.StartNew(() =>
            {
                SaveTablesAsync(tables,  (freq, index, tableNumber, size) =>
                {
                    progressView.SetMessage(string.Format(CalibrationRS.CalTableWindowViewModel_SaveTablesForFreq,
                        tableNumber, freq));
                    progressView.SetProgress(index);
                    progressView.Maximum = size;
                }).Wait();
                progressView.CloseAsync();
            }, TaskCreationOptions.LongRunning);
            // Clears the flags and publishes TablesSavedEvent once the worker has finished.
            SetHasSaved();
        }

        /// <summary>
        /// Метод для записи таблицы в устройство
        /// </summary>
        private async Task SaveTablesAsync(IEnumerable<KeyValuePair<int, CalibrationTable>> tables, ProgressDelegate progress = null)
        {
            if (_wnd == null) return;
            try
            {
                IsInProgress = true;
                // UnloadTables writes each pair's table into the slot given by its key.
                await CalibTableHelper.UnloadTables(_driver, tables, progress);
                return;
            }
            catch (Exception ex)
            {
                // The error is shown here and not rethrown, so the Wait in SaveTables returns
                // normally.
                IoC.Get<IWindowManager>().ShowError("", ex.Message, ex);
                return;
            }
            finally
            {
                IsInProgress = false;
            }
        }
        /// <summary>
        /// Метод обновления таблиц
        /// </summary>
        public async Task UpdateTables()
        {
            // Without a source nothing is read, and Items keeps its contents.
            if (_driver == null) return;

            // Items is cleared before the view check. Without a view, the method returns with the
            // list empty and nothing read.
            if (Items.Any()) Items.Clear();
            if (_wnd == null) return;
            var progressView = await DialogManager.ShowProgressAsync(_wnd, CalibrationRS.CalTableWindowViewModel_ProgressViewTitle_Read, "");
            progressView.SetMessage(CalibrationRS.CalTableWindowViewModel_UpdateTables_PreReading);
            // Reading blocks a long-running worker with Wait. A failure comes out of Wait as an
            // AggregateException, which the callers' catch blocks display.
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    UpdateTablesAsync((freq, index, tableNumber, size) =>
                    {
                        progressView.SetMessage(string.Format(CalibrationRS.CalTableWindowViewModel_ReadTableMessage, tableNumber, freq));
                        progressView.SetProgress(index);
                        progressView.Maximum = size;

                        ProgressMessage = string.Format(CalibrationRS.CalTableWindowViewModel_ReadTableMessage, tableNumber, freq);
                    }).Wait();
                }
                finally
                {
                    // Closes the dialog even when reading fails, so it never stays open after an
                    // error.
                    progressView.CloseAsync();
                }
            }, TaskCreationOptions.LongRunning);
        }
        /// <summary>
        /// Метод для установки всех ячеек флага изменения таблицы на false
        /// </summary>
        private static void SetValueToFalse(ref bool[] buffer)
        {
            // Clears the array in place, so the same array instance is kept.
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = false;
            }
        }
        /// <summary>
        /// Метод чтения таблиц
        /// </summary>
        private async Task UpdateTablesAsync(ProgressDelegate progress)
        {
            try
            {
                // A null callback is replaced by an empty one, so the loop can call it without
                // checks.
                if (progress == null)
                    progress = (freq, index, tableNumber, size) => { };

                IsInProgress = true;
                // The source reports how many slots it has, and each of them is read once.
                var count = await this._driver.GetCapacity();
                // The flags are rebuilt from what this read finds, so earlier flags don't carry
                // over.
                SetValueToFalse(ref this._isChanged);
                // Empty or unreadable slots are queued in order. When a non-empty table turns up
                // after one, both its own slot and the oldest queued slot are marked changed, and
                // its own slot is queued in turn, because tables are listed compactly and the
                // file's numbering no longer matches.
                Queue<int> emptyTableIndex = new Queue<int>();
                for (var i = 0; i < count; i++)
                {
                    try
                    {
                        var table = await this._driver.Read(i);
                        // Reports slot i as step i+1 of count. For example, the last of 16 slots
                        // reports 16 of 16.
                        progress(table.Freq, i + 1, i, count);
                        if (table.Points.Count != 0)
                        {
                            // Example: slot 0 holds a table, 1 is empty, 2 and 3 hold tables. Slot
                            // 2 flags 2 and dequeued 1, leaving queue [2]; slot 3 flags 3 and
                            // dequeued 2, leaving [3]. Items then holds three tables at positions
                            // 0..2, and slots 1..3 are flagged, so a save moves them down and
                            // blanks slot 3.
                            if (emptyTableIndex.Count != 0)
                            {
                                _isChanged[i] = true;
                                var pos = emptyTableIndex.Dequeue();
                                _isChanged[pos] = true;
                                emptyTableIndex.Enqueue(i);
                                HasChanges = true;
                            }
                            // The view model gets its position in Items as its index, not the slot
                            // it was read from. ActivateItem adds it and makes it the active
                            // table.
                            ActivateItem(new CalibrationTableViewModel(this, table, Items.Count));
                        }
                        else
                        {
                            emptyTableIndex.Enqueue(i);
                        }
                    }
                    catch(InvalidOperationException ex)
                    {
                        // Progress still moves on, with frequency 0, so the bar reaches the end
                        // even when slots fail.
                        progress(0, i + 1, i, count);
                        if (ex.Data.Keys.Count != 0)
                        {
                            ProgressMessage = string.Format(CalibrationRS.CalTableWindowViewModel_TableReadError,
                                i + 1);
                            emptyTableIndex.Enqueue(i);
                            this._isChanged[i] = true;
                            HasChanges = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Any other read failure counts as a gap. The slot is queued and flagged,
                        // so the next save overwrites it.
                        emptyTableIndex.Enqueue(i);
                        this._isChanged[i] = true;
                        HasChanges = true;
                        progress(0, i + 1, i, count);
                        ProgressMessage = string.Format(CalibrationRS.CalTableWindowViewModel_TableReadError, i + 1);
                    }
                }
            }
            finally
            {
                // The per-slot read-error text is cleared here, so it doesn't last past the read.
                IsInProgress = false;
                ProgressMessage = null;
            }

        }



        /// <summary>
        /// Метод для обработки комманды записи всех таблиц в файл
        /// </summary>
        public async Task ExportToFile()
        {
            // The chosen button's TableFormatVersion comes back. The default branch below writes
            // Version2 for any other value.
            var fileFormat = IoC.Get<IWindowManager>().ShowMessageBox(CalibrationRS.CalTableWindowViewModel_ExportToFile_File_Format, CalibrationRS.CalTableWindowViewModel_ExportToFile_Select_File_Format,
                MessageBoxIconType.Question, new[] {
                new MessageBoxButton<TableFormatVersion>(
                    CalibrationRS.CalTableWindowViewModel_ExportToFile_Version_1_0,
                    TableFormatVersion.Version1, false, false),
                new MessageBoxButton<TableFormatVersion>(
                    CalibrationRS.CalTableWindowViewModel_ExportToFile_Version_1_1,
                    TableFormatVersion.Version1_1, false, false),
                new MessageBoxButton<TableFormatVersion>(
                    CalibrationRS.CalTableWindowViewModel_ExportToFile_Version_2_0,
                    TableFormatVersion.Version2, false, false) });

            // The format is asked for first, so cancelling this dialog ends the export after a
            // format was already picked.
            var file = IoC.Get<IWindowManager>().ShowSaveFileDialog(CalibrationRS.CalTableWindowViewModel_SaveFileDialog, ".csv",
                CalibrationRS.CalTableWindowViewModel_ExportToFile_File_Microsoft_Excel___csv, defaultFileName: "RDF_Table");

            if (file.IsNullOrWhiteSpace())
                return;
            try
            {
                IsInProgress = true;
                ICalibrationDataSource destDataSource;
                switch (fileFormat)
                {
                    case TableFormatVersion.Version1:
                        destDataSource = CalibTableHelper.GetRdf734CalibrationFromFile(_host, file, version: TableFormatVersion.Version1);
                        break;
                    case TableFormatVersion.Version1_1:
                        destDataSource = CalibTableHelper.GetRdf734CalibrationFromFile(_host, file, version: TableFormatVersion.Version1_1);
                        break;
                    case TableFormatVersion.Version2:
                        destDataSource = CalibTableHelper.GetRdf734CalibrationFromFile(_host, file, version: TableFormatVersion.Version2);
                        break;
                    default:
                        destDataSource = CalibTableHelper.GetRdf734CalibrationFromFile(_host, file, version: TableFormatVersion.Version2);
                        break;
                }
                // By default all tables are written, padded with empty tables to 16 slots.
                var tables = GetAllCalibrationTables();

                bool isCurrentFile = false;
                // Writing over the working file: the new destination replaces _driver, and only
                // the flagged slots are written.
                if (_driver != null && file.Equals(_driver.GetPath()))
                {
                    isCurrentFile = true;
                    _driver = destDataSource;
                    tables = GetModifiedCalibrationTables();
                }
                // New tables have no source yet, so the exported file becomes the working source
                // and gets the title.
                if (_driver == null)
                {
                    _driver = destDataSource;
                    isCurrentFile = true;
                    WindowTitle = string.Format(CalibrationRS.CalTableWindowViewModel_WindowTitle_File_FileName, Path.GetFileName(file));
                }

                var progressView = await DialogManager.ShowProgressAsync(_wnd, CalibrationRS.CalTableWindowViewModel_ExportToFile_Write, "");
                try
                {
                    await CalibTableHelper.UnloadTables(destDataSource, tables,
                        (freq, index, tableNumber, size) =>
                        {
                            progressView.SetMessage(string.Format(CalibrationRS.CalTableWindowViewModel_SaveTablesForFreq,
                                tableNumber, freq));
                            progressView.SetProgress(index);
                            progressView.Maximum = size;
                        });
                }
                finally
                {
                    // This is the only place the close of the progress dialog is awaited.
                    await progressView.CloseAsync();
                }

                // Flags are cleared only when the written file is the working source. An export to
                // any other file leaves unsaved changes pending.
                if (isCurrentFile) SetHasSaved();
                return;
            }
            catch (Exception ex)
            {
                IoC.Get<IWindowManager>().ShowError("", ex.Message, ex);
                return;
            }
            finally
            {
                IsInProgress = false;
                ProgressMessage = null;
            }
        }
        /// <summary>
        /// Метод для записи таблицы в устройство
        /// </summary>
        public async void ExportToDevice()
        {
            // A null DeviceInfo means the picker was cancelled.
            DeviceInfo descDevice = IoC.Get<IWindowManager>().ShowOpenDeviceDialog(CalibrationRS.CalTableWindowViewModel_OpenDeviceDialog);
            if (descDevice == null) return;

            IEnumerable<KeyValuePair<int, CalibrationTable>> tables;
            bool isCurrentDevice = false;
            // Writing back to the current device sends only the flagged slots. Any other device
            // gets all 16, padded with empty tables.
            if (_driver != null && descDevice.VirtualPath == _driver.GetPath())
            {
                tables = GetModifiedCalibrationTables();
                isCurrentDevice = true;
            }
            else
            {
                tables = GetAllCalibrationTables();
            }

            ICalibrationDataSource dest;
            if (isCurrentDevice)
            {
                dest = _driver;
            }
            else
            {
                // Here dest only decides whether a write is attempted. ExportToDeviceAsync opens
                // its own source for the device by virtual path.
                dest = await CalibTableHelper.GetRdf734CalibrationFromDevice(_host, descDevice.VirtualPath);
            }

            if (dest != null)
            {
                var progressView = await DialogManager.ShowProgressAsync(_wnd, CalibrationRS.CalTableWindowViewModel_ProgressViewTitle_Save, "");
                try
                {
                    // Same blocking pattern as SaveTables: the write runs on a long-running worker
                    // while the dialog is updated.
                    await Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            ExportToDeviceAsync(tables, descDevice, (freq, index, tableNumber, size) =>
                            {
                                progressView.SetMessage(string.Format(CalibrationRS.CalTableWindowViewModel_SaveTablesForFreq,
                                    tableNumber, freq));
                                progressView.SetProgress(index);
                                progressView.Maximum = size;

                            }).Wait();
                        }
                        finally
                        {
                            progressView.CloseAsync();
                        }
                    }, TaskCreationOptions.LongRunning);
                }
                catch (Exception ex)
                {
                    // The failure comes wrapped by Wait and by the task, so GetBaseException is
                    // used to show the innermost message.
                    IoC.Get<IWindowManager>().ShowError("", ex.GetBaseException().Message, ex);
                    return;
                }
            }
            else
            {
                IoC.Get<IWindowManager>().ShowError("", CalibrationRS.CalTableWindowViewModel_OpenDevice_RDF_Version_Not_Support_CalibrationTableRead);
            }

            // This is reached only when the write didn't throw, because the catch returns. For the
            // current device, dest is the non-null _driver.
            if (isCurrentDevice)
                SetHasSaved();
        }


        private async Task ExportToDeviceAsync(IEnumerable<KeyValuePair<int, CalibrationTable>> tables, DeviceInfo descDevice, ProgressDelegate progress)
        {
            try
            {
                IsInProgress = true;
                var dest = await CalibTableHelper.GetRdf734CalibrationFromDevice(_host, descDevice.VirtualPath);
                if (dest != null)
                {
                    // When there are no loaded tables with a source, as after
                    // MakeNewCalibrationTables, the target device becomes the working source, and
                    // later saves go to it.
                    if (_driver == null)
                    {
                        _driver = dest;
                        WindowTitle = string.Format(CalibrationRS.CalTableWindowViewModel_WindowTitle_Device_DeviceName,
                            descDevice.DisplayName);
                    }
                    await CalibTableHelper.UnloadTables(dest, tables, progress);
                    return;
                }
                IoC.Get<IWindowManager>().ShowError("", CalibrationRS.CalTableWindowViewModel_OpenDevice_RDF_Version_Not_Support_CalibrationTableRead);
            }
            finally
            {
                IsInProgress = false;
                ProgressMessage = null;
            }
        }

        public bool IsInProgress
        {
            get { return _isInProgress; }
            set
            {
                // The equality guard keeps repeated sets from raising change notifications.
                if (value == _isInProgress) return;
                _isInProgress = value;
                NotifyOfPropertyChange(() => IsInProgress);
            }
        }

        public string ProgressMessage
        {
            get { return _progressMessage; }
            set
            {
                if (value == _progressMessage) return;
                _progressMessage = value;
                NotifyOfPropertyChange(() => ProgressMessage);
            }
        }

        /// <summary>
        /// Window-level unsaved flag checked by SaveTables and the open prompts. The per-slot
        /// detail lives in _isChanged.
        /// </summary>
        public bool HasChanges
        {
            get { return _hasChanges; }
            set
            {
                if (value == _hasChanges) return;
                _hasChanges = value;
                NotifyOfPropertyChange(() => HasChanges);
            }
        }

        /// <summary>
        /// Метод для установки всех необходимых значений при сохранении таблиц
        /// </summary>
        private void SetHasSaved()
        {
            // Clears every per-slot flag, then the window flag, then tells broker listeners that
            // the tables were saved.
            SetValueToFalse(ref _isChanged);
            ProgressMessage = CalibrationRS.CalTableWindowViewModel_ProgressMessage_TableHasChange;
            HasChanges = false;
            this.Broker.Publish(new TablesSavedEvent());
        }

        /// <summary>
        /// Метод для создания новых таблиц
        /// </summary>
        public async Task MakeNewCalibrationTables()
        {
            // The prompt appears only when there are unsaved changes. The old tables are cleared
            // in any case.
            if (HasChanges && IoC.Get<IWindowManager>().AskUserYesNo(CalibrationRS.CalTableWindowViewModel_SaveDialog, CalibrationRS.CalTableWindowViewModel_SaveChangesQuestion))
            {
                await SaveTables();
            }
            this.Items.Clear();
            // With no source, the next SaveTables turns into ExportToFile.
            this._driver = null;
            // Creates five blank tables numbered 0 to 4.
            for (int i = 0; i < 5; i++)
            {
                ActivateItem(new CalibrationTableViewModel(this, i));
            }
            // Flags both each item and its slot, so all five count as unsaved until written.
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].HasChanges = true;
                _isChanged[i] = true;
            }
            WindowTitle = CalibrationRS.CalTableWindowViewModel_MakeNewCalibrationTables_New_Tables;
        }
        /// <summary>
        /// Метод получения всех таблиц
        /// </summary>
        private IEnumerable<KeyValuePair<int, CalibrationTable>> GetAllCalibrationTables()
        {
            // Pairs each item's TableNumber with its table, then adds empty tables numbered from
            // the item count up to 15. Example: 5 items give slots 0..4 from Items and empty
            // tables for 5..15, 16 pairs in total. With 16 or more items nothing is added.
            var tables = Items.Select(d => new KeyValuePair<int, CalibrationTable>(d.TableNumber, d.Table)).ToList();
            var count = Items.Count;
            if (count >= TableCount) return tables;
            for (int i = 0; i < TableCount - count; i++)
            {
                tables.Add(new KeyValuePair<int, CalibrationTable>(count + i, new CalibrationTable()));
            }
            return tables;
        }
        /// <summary>
        /// Метод получения изменненных таблиц
        /// </summary>
        private IEnumerable<KeyValuePair<int, CalibrationTable>> GetModifiedCalibrationTables()
        {
            var tables = new List<KeyValuePair<int, CalibrationTable>>();
            var tableCount = Items.Count;
            // Walks all 16 slots. A flagged slot takes the table at that position in Items, or an
            // empty table past the end, so deleted trailing slots are blanked.
            for (int i = 0; i < TableCount; i++)
            {
                if (_isChanged[i])
                    tables.Add(new KeyValuePair<int, CalibrationTable>(i, i < tableCount ? Items[i].Table : new CalibrationTable()));
            }
            return tables;
        }

        /// <summary>
        /// Метод для установки всех необходимых значений при несохраненных таблицах
        /// </summary>
        private void SetHasChanges()
        {
            // Sets the changed message and raises the window-level flag; the per-slot flag is left
            // to the caller.
            ProgressMessage = CalibrationRS.CalTableWindowViewModel_ProgressMessage_HasChange;
            HasChanges = true;
        }
        /// <summary>
        /// Метод для установки всех необходимых значений при несохраненных таблицах
        /// </summary>
        public void SetHasChanges(TableChangedByUserEvent msg)
        {
            SetHasChanges();
            // The event carries the slot number, which is used directly as the index into
            // _isChanged.
            _isChanged[msg.TableNumber] = true;
        }
        public void DeleteTable()
        {
            if (SelectedItem == null) return;
            // This relies on item positions matching TableNumber. Example: delete item 1 of 4.
            // Items 1..3 get numbers 0..2 and slots 1..3 are flagged; after the removal the three
            // items left are numbered 0, 1, 2, and a save blanks slot 3.
            for (int i = SelectedItem.TableNumber; i < Items.Count; i++)
            {
                _isChanged[i] = true;
                Items[i].TableNumber = (i - 1);
            }

            SetHasChanges();
            // The selected item is removed only after renumbering, so the loop above still covers
            // it.
            Items.Remove(SelectedItem);
            if(Items.Any())
                SelectedItem = Items.FirstOrDefault();
        }

        public void KeyPress(KeyEventArgs args)
        {
        }

        public void CopyTable()
        {
            if (SelectedItem == null) return;
            // Only the selected table is kept, and pasting can happen later on any table.
            _clipboard = SelectedItem.Table;
        }

        public void PasteTable()
        {
            // Pasting needs both something copied and a selected target.
            if (_clipboard == null || SelectedItem == null)
                return;
            // Sets HasChanges directly instead of calling SetHasChanges, so ProgressMessage is
            // left as it is.
            HasChanges = true;
            _isChanged[SelectedItem.TableNumber] = true;
            // The item is found by the selected table's number, which assumes that number equals
            // its position in Items.
            Items[SelectedItem.TableNumber].Table = _clipboard;
            SelectedItem.HasChanges = true;
        }

        public void AddNewTable()
        {
            // At most TableCount tables. The new one is numbered with the next free position.
            if (Items.Count >= TableCount) return;
            var newTable = new CalibrationTableViewModel(this, Items.Count);
            // Added with Add rather than ActivateItem, so it is not made active, and no slot flag
            // or HasChanges is set here.
            Items.Add(newTable);
        }

        /// <summary>
        /// Set once in the constructor. TablesSavedEvent is published on it, and
        /// TableChangedByUserEvent arrives through it.
        /// </summary>
        public IEventBroker Broker { get; }
    }
}
