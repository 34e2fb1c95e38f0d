/*
 * View models for choosing network devices, browsing them in the shell and managing the ports the
 * device network runs on. NetMapDialogViewModel wraps a device list as a pick-one-or-many dialog.
 * NetMapViewModel flips between two device lists whenever the shown list raises a view-change
 * request, and feeds each non-null selection into one shared DeviceInfoViewModel.
 * DeviceSettingsViewModel polls UrbNetService on a timer, keeps its PortItemViewModel items in
 * step with the service's ports, and forwards add, remove and enable commands back to it.
 * PortInfoComparer defines port identity by VirtualPath for that diffing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.Micro;
using MahApps.Metro.Controls.Dialogs;
using NLog;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser.Properties;
using ElbeBex.UrbNet;
using ElbeBex.View;
using RS = ElbeBex.DeviceBrowser.Properties.Resources;
using SelectionMode = System.Windows.Controls.SelectionMode;
using TreeView = System.Windows.Controls.TreeView;

namespace ElbeBex.DeviceBrowser
{
    /// <summary>
    /// Dialog that lets the caller pick one or more devices. After it closes with true, the caller
    /// reads SelectedDevice or SelectedDevices.
    /// </summary>
    [Export(typeof(INetMapDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class NetMapDialogViewModel : Screen, INetMapDialog
    {
        /// <summary>
        /// Subscription to the list's selection stream, held so it can be disposed when the dialog
        /// closes.
        /// </summary>
        private readonly IDisposable _subscribe;
        public NetMapDialogViewModel()
        {
            DisplayName = RS.NetMapDialogViewModel_NetMapDialogViewModel_Select_device;
            List = IoC.Get<DeviceListViewModel>();
            // Every selection change in the list is pushed into SelectedDevice through
            // SelectDevice.
            _subscribe = List.OnSelectionChanged.Subscribe(SelectDevice);
        }

        private void SelectDevice(IDeviceViewModel deviceViewModel)
        {
            // A selection-cleared event (null device) clears the chosen device.
            SelectedDevice = deviceViewModel?.Info;
        }

        /// <summary>
        /// Stored in the wrapped list's SelectionMode rather than here, so the list's own behaviour
        /// changes with it. False maps to Single.
        /// </summary>
        public bool CanSelectMultiple
        {
            get { return List.SelectionMode == SelectionMode.Multiple; }
            set { List.SelectionMode = value ? SelectionMode.Multiple : SelectionMode.Single; }
        }

        public DeviceInfo SelectedDevice { get; set; }

        /// <summary>
        /// Projects the list's current selection to DeviceInfo lazily, so each enumeration reflects
        /// the selection at that moment.
        /// </summary>
        public IEnumerable<DeviceInfo> SelectedDevices
        {
            get { return List.SelectedDevices.Select(a => a.Info); }
        }

        public void SetFilter(Func<DeviceInfo, bool> filter)
        {
            List.SetFilter(filter);
        }

        /// <summary>
        /// Only a real close tears down the subscription and the list. A plain deactivation keeps
        /// both, so the dialog can be shown again.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                _subscribe.Dispose();
                List.TryClose();
            }
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Closing with true sets a positive dialog result for a caller using ShowDialog. Cancel
        /// below closes with false.
        /// </summary>
        public void Select()
        {
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }

        public DeviceListViewModel List { get; private set; }
    }

    /// <summary>
    /// Carries no data; any meaning comes from the type alone.
    /// </summary>
    public class DeviceViewChangedEvent
    {
    }


    /// <summary>
    /// Shell screen that shows one of two device lists next to a details panel for the last
    /// selected device.
    /// </summary>
    [Export(typeof(IShellViewModel))]
    public class NetMapViewModel : Conductor<IDeviceViewModel>.Collection.OneActive, IShellViewModel
    {
        private readonly IAuthService _auth;
        private bool _isViewInfo;
        /// <summary>
        /// Last non-null selection from either list, kept so the details can be rebuilt when the
        /// signed-in user changes.
        /// </summary>
        private IDeviceViewModel _lastDevice;
        private IDeviceListViewModel _list;
        private readonly IDeviceListViewModel _listView;
        private readonly IDeviceListViewModel _infraView;

        [ImportingConstructor]
        public NetMapViewModel(IAuthService auth)
        {
            _auth = auth;
            _listView = IoC.Get<DeviceListViewModel>();
            // A view-change request from the flat list switches to the infra list, and vice versa
            // below. The lambda reads _infraView when it fires, so the later assignment at
            // construction time is seen. ObserveOnDispatcher raises the List change notification
            // on the UI thread.
            _listView.OnViewChanged.ObserveOnDispatcher().Subscribe(_ =>
            {
                List = _infraView;
            });
            // A null selection hides the info panel. A non-null one shows it, is remembered in
            // _lastDevice and is passed to Info.Update. The same pipeline is wired for the infra
            // list below.
            _listView.OnSelectionChanged.Do(a => IsViewInfo = a != null).Where(a => a != null).Do(a => _lastDevice = a).Subscribe(a => Info.Update(a));
            _infraView = IoC.Get<InfraDeviceListViewModel>();
            _infraView.OnViewChanged.ObserveOnDispatcher().Subscribe(_ =>
            {
                List = _listView;
            });
            _infraView.OnSelectionChanged.Do(a => IsViewInfo = a != null).Where(a => a != null).Do(a => _lastDevice = a).Subscribe(a => Info.Update(a));
            // The shell starts on the infra list.
            List = _infraView;
            Info = IoC.Get<DeviceInfoViewModel>();
            IsViewInfo = false;
            DisplayName = Properties.Resources.NetMapViewModel_NetMapViewModel_Title;

            // When the user changes, the details are rebuilt from the remembered device, so what
            // is shown can follow the new user.
            _auth.OnUserChanged.Subscribe(_ => Info.Update(_lastDevice));
        }

        /// <summary>
        /// Setter ignores an identical value, so switching to the list already shown raises no
        /// notification.
        /// </summary>
        public IDeviceListViewModel List
        {
            get { return _list; }
            private set
            {
                if (Equals(value, _list))
                {
                    return;
                }
                _list = value;
                NotifyOfPropertyChange(() => List);
            }
        }

        public DeviceInfoViewModel Info { get; private set; }

        /// <summary>
        /// The info panel's lifecycle is driven by this screen's own activation and deactivation.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            Info.Activate();
        }

        protected override void OnDeactivate(bool close)
        {
            Info.Deactivate();
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Drives whether the details panel is visible. It is set by the selection pipelines and
        /// notifies only on a real change.
        /// </summary>
        public bool IsViewInfo
        {
            get { return _isViewInfo; }
            set
            {
                if (value.Equals(_isViewInfo))
                {
                    return;
                }
                _isViewInfo = value;
                NotifyOfPropertyChange(() => IsViewInfo);
            }
        }
        public void Dispose()
        {
        }
    }




    /// <summary>
    /// Settings section with Id "net" that lists live ports, lets the user add, toggle and remove
    /// them, and stores the UDDB folder path.
    /// </summary>
    [Export(typeof (ISettingsSectionViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceSettingsViewModel : Conductor<PortItemViewModel>.Collection.AllActive, ISettingsSectionViewModel
    {
        private readonly IWindowManager _mng;
        private readonly IUserSettingsProvider _settingsProvider;
        private readonly IAuthService _auth;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Polling subscription, disposed only when the section is closed.
        /// </summary>
        private readonly IDisposable _timer;
        private LanguageSettingsViewModel _languageSettings = new LanguageSettingsViewModel();

        [System.ComponentModel.Composition.ImportingConstructor]
        public DeviceSettingsViewModel(IWindowManager mng, IUserSettingsProvider settingsProvider, IAuthService auth)
        {
            OrderIndex = 0;
            _mng = mng;
            _settingsProvider = settingsProvider;
            _auth = auth;
            // First tick after 100 ms, then every 300 ms. No scheduler is given, so ticks do not
            // arrive on the UI dispatcher. Ticks are filtered out while a previous update is still
            // running.
            _timer = Observable.Timer(TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(300)).Where(_ => !_alreadyUpdate).Subscribe(UpdateTick);
            // Starts from the stored UDDB path when saved settings exist. Otherwise the path stays
            // null until the user picks one.
            var s = _settingsProvider.GetAllUserSetting<UrbNetSettings>();
            if (s != null)
            {
                UddbFolderPath = s.UddbPath;
            }
            DisplayName = Resources.DeviceSettingsViewModel_DeviceSettingsViewModel_DisplayName;
            IsAvalable = true;
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // The default view over Items is taken after the view loads and sorted by VirtualPath
            // descending. Refresh re-applies the sort when ports change.
            _collView = CollectionViewSource.GetDefaultView(Items);
            _collView?.SortDescriptions.Add(new SortDescription("VirtualPath", ListSortDirection.Descending));
        }

        private readonly IEqualityComparer<PortInfo> _comparer = new PortInfoComparer();
        /// <summary>
        /// Two guards for overlapping ticks: _alreadyUpdate is a plain flag also checked by the
        /// timer filter, and _isRefreshed is claimed atomically (0 free, 1 busy).
        /// </summary>
        private bool _alreadyUpdate;
        private ICollectionView _collView;
        private bool _settingsAvalable;
        private string _uddbFolderPath;
        private int _isRefreshed;

        public bool SettingsAvalable
        {
            get { return _settingsAvalable; }
            set
            {
                _settingsAvalable = value;
                NotifyOfPropertyChange(() => SettingsAvalable);
            }
        }

        /// <summary>
        /// Mirrors the service's ports into Items in three passes: add, remove, update. Example:
        /// Items hold paths A and B and the service returns B and C. C is created and updated, A is
        /// deactivated, then B and C receive fresh info. With _changed equal to 2, the view is
        /// refreshed.
        /// </summary>
        private async void UpdateTick(long d)
        {
            // Each tick republishes whether the service is loaded. An unloaded service skips the
            // sync entirely.
            SettingsAvalable = UrbNetService.Instance.IsLoad;
            if (!SettingsAvalable)
            {
                return;
            }
            if (_alreadyUpdate)
            {
                return;
            }
            // CompareExchange returns the previous value, so 1 means another tick already holds
            // the guard.
            if(Interlocked.CompareExchange(ref _isRefreshed, 1, 0) == 1)
            {
                return;
            }
            _alreadyUpdate = true;
            int _changed = 0;
            try
            {
                // ConfigureAwait(false) lets the rest run off the UI thread, which is why the view
                // refresh below is marshalled with Execute.OnUIThread.
                var ports = await UrbNetService.Instance.GetPorts().ConfigureAwait(false);
                foreach (var settings in ports.Except(Items.Select(a => a.Info),_comparer).ToArray())
                {
                    var port = new PortItemViewModel();
                    Items.Add(port);
                    port.Update(settings);
                    _changed++;
                }
                foreach (var itemToRemove in Items.Select(a => a.Info).Except(ports, _comparer).ToArray())
                {
                    var port = Items.FirstOrDefault(a => a.Info.VirtualPath == itemToRemove.VirtualPath);
                    // Deactivating with close true makes this all-active conductor drop the item
                    // from Items.
                    DeactivateItem(port, true);
                    _changed++;
                }
                // Every listed port, including ones just added, gets its latest info. Changes to
                // ports that kept their VirtualPath show up through this pass.
                foreach (var portInfo in ports)
                {
                    Items.FirstOrDefault(a => a.Info.VirtualPath == portInfo.VirtualPath)?.Update(portInfo);
                }
                // The view is refreshed only when items were added or removed, not on plain
                // updates.
                if (_changed != 0)
                {
                    Execute.OnUIThread(() => { _collView?.Refresh(); });
                }

            }
            catch (Exception ex)
            {
                // Failures are only logged. The finally block frees the guards, so the next tick
                // retries.
                _logger.Error(ex, Resources.DeviceSettingsViewModel_UpdateTick_Updating_port_information_Error);
            }
            finally
            {
                _alreadyUpdate = false;
                Interlocked.Exchange(ref _isRefreshed, 0);
            }
        }

        /// <summary>
        /// Flips the port's enabled flag and sends its settings to the service. The list picks up
        /// the new state on a later poll.
        /// </summary>
        public void PlayPausePort(PortItemViewModel model)
        {
            try
            {
                model.Settings.IsEnabled = !model.Settings.IsEnabled;
                UrbNetService.Instance.Update(model.Settings);
            }
            catch (Exception ex)
            {
                _mng.ShowError(Resources.DeviceSettingsViewModel_PlayPausePort_Disconnecting_port_Error, Resources.DeviceSettingsViewModel_PlayPausePort_An_error_occurred_while_disconnecting_the_port, ex);
            }
        }

        /// <summary>
        /// Asks the service to drop the port. The item leaves Items on the next poll, once the
        /// service no longer reports its VirtualPath.
        /// </summary>
        public void CloseItem(PortItemViewModel model)
        {
            try
            {
                UrbNetService.Instance.RemovePort(model.Info.Settings);
            }
            catch (Exception ex)
            {
                _mng.ShowError(Resources.DeviceSettingsViewModel_PlayPausePort_Disconnecting_port_Error, Resources.DeviceSettingsViewModel_PlayPausePort_An_error_occurred_while_disconnecting_the_port, ex);
            }
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close)
            {
                _timer.Dispose();
            }
        }

        /// <summary>
        /// Adds a USB port. Exceeding the port limit gets its own message; any other failure is
        /// shown with the exception.
        /// </summary>
        public void AddUsbPort()
        {
            try
            {
                UrbNetService.Instance.AddPort(new PortSettings(null, "USB", null, true, "USB"));
            }
            catch (TooManyPortsException)
            {
                _mng.ShowError(Resources.DeviceSettingsViewModel_AddUsbPort_CaptionError, Resources.DeviceSettingsViewModel_AddUsbPort_CaptionContent1);
            }
            catch (Exception ex)
            {
                _mng.ShowError(Resources.DeviceSettingsViewModel_AddUsbPort_CaptionError, Resources.DeviceSettingsViewModel_AddUsbPort_CaptionContent2, ex);
            }
        }

        public void AddUdpPort()
        {
            var dialog = new UdpPortDialogViewModel();
            // Only the user named root gets root options in the dialog. With no current user the
            // flag is false.
            dialog.IsRoot = _auth.CurrentUser?.UserName == "root";
            if (_mng.ShowDialog(dialog) == true)
            {
                try
                {
                    // For example, LocalPort 5000 and RemotePort 6000 give local(<local
                    // address>:5000)remote(<remote address>:6000).
                    var connectionString = $"local({dialog.LocalAddress}:{dialog.LocalPort})remote({dialog.RemoteAddress}:{dialog.RemotePort})";
                    // Raw mode selects type RawUDP instead of UDP. The last argument stays "UDP"
                    // in both cases.
                    UrbNetService.Instance.AddPort(new PortSettings(null, dialog.IsRawMode?"RawUDP":"UDP", connectionString, true, "UDP"));
                }
                catch (TooManyPortsException)
                {
                    _mng.ShowError(Resources.DeviceSettingsViewModel_AddUdpPort_CaptionError, Resources.DeviceSettingsViewModel_AddUsbPort_CaptionContent1);
                }
                catch (Exception ex)
                {
                    _mng.ShowError(Resources.DeviceSettingsViewModel_AddUdpPort_CaptionError, Resources.DeviceSettingsViewModel_AddUsbPort_CaptionContent2, ex);
                }
            }
        }

        /// <summary>
        /// Offers only system serial port names not already used as the connection string of an
        /// existing Serial item.
        /// </summary>
        public void AddSerialPort()
        {
           var alreadyLinked = Items.Select(a => a.Info).Where(a => a.Settings.Type == "Serial").Select(a => a.Settings.ConnectionString).ToArray();
            var names = SerialPort.GetPortNames().Where(a => !alreadyLinked.Contains(a)).Select(a => new SelectItemModel(a, Resources.DeviceSettingsViewModel_AddSerialPort_SerialPortName + a, a)).ToArray();
            // With every port already linked, the user gets a warning instead of an empty dialog.
            if (names.Length == 0)
            {
                _mng.ShowWarning(Resources.DeviceSettingsViewModel_AddSerialPort_Error, Resources.DeviceSettingsViewModel_AddSerialPort_ErrorContent);
                return;
            }
            var selectedItems = _mng.ShowSelectManyDialog(
                Resources.DeviceSettingsViewModel_AddSerialPort_DialogCaption, 
                Resources.DeviceSettingsViewModel_AddSerialPort_Header, 
                Resources.DeviceSettingsViewModel_AddSerialPort_ButtonAdd, 
                Resources.DeviceSettingsViewModel_AddSerialPort_ButtonCancel, 
                names);
            // A null result means the dialog was cancelled.
            if (selectedItems == null)
            {
                return;
            }
            // Each chosen port is added on its own, so one failure is reported and the rest are
            // still tried.
            foreach (var selectedItem in selectedItems)
            {
                try
                {
                    // Tag holds the raw port name given when the choice was built, used as the
                    // connection string.
                    UrbNetService.Instance.AddPort(new PortSettings(null, "Serial", (string) selectedItem.Tag, true, "Serial"));
                }
                catch (TooManyPortsException)
                {
                    _mng.ShowError(Resources.DeviceSettingsViewModel_AddSerialPort_ErrorCaption, Resources.DeviceSettingsViewModel_AddUsbPort_CaptionContent1);
                }
                catch (Exception ex)
                {
                    _mng.ShowError(Resources.DeviceSettingsViewModel_AddSerialPort_ErrorCaption, Resources.DeviceSettingsViewModel_AddUsbPort_CaptionContent2, ex);
                }
            }
        }

        public LanguageSettingsViewModel LanguageSettings
        {
            get { return _languageSettings; }
            set
            {
                if (Equals(value, _languageSettings))
                {
                    return;
                }
                _languageSettings = value;
                NotifyOfPropertyChange(() => LanguageSettings);
            }
        }

        /// <summary>
        /// Setter notifies on every assignment, even with the same value.
        /// </summary>
        public string UddbFolderPath
        {
            get { return _uddbFolderPath; }
            set
            {
                _uddbFolderPath = value;
                NotifyOfPropertyChange(() => UddbFolderPath);
            }
        }

        /// <summary>
        /// A null result means the folder dialog was cancelled, so the current path is kept.
        /// </summary>
        public void SelectUddbFolderPath()
        {
            var path = _mng.ShowSelectFolderDialog(Resources.DeviceSettingsViewModel_SelectUddbFolderPath_SelectUddbPath, UddbFolderPath);
            if (path != null)
            {
                UddbFolderPath = path;
            }
        }

        public void SetDefaultUddbPath()
        {
            // Default is the uddb folder under the application's base directory.
            UddbFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uddb");
        }

        public int OrderIndex { get; private set; }
        public string Id { get { return "net"; } }
        public bool IsAvalable { get; private set; }
        /// <summary>
        /// Builds fresh settings with Lang fixed to "ru", carrying over the stored SerialNumber or
        /// 0 if none is stored. Language settings are saved first. The current port settings are
        /// included only while the service is loaded, before everything is written back through the
        /// provider.
        /// </summary>
        public async Task SaveSettings()
        {
            var settings = new UrbNetSettings { UddbPath = UddbFolderPath, Lang = "ru", SerialNumber = _settingsProvider.GetAllUserSetting<UrbNetSettings>()?.SerialNumber ?? 0 };

            await LanguageSettings.SaveSettings();
            _logger.Debug($"Save UrbNetSettings : {settings}");
            if (UrbNetService.Instance.IsLoad)
            {
                settings.Ports = (await UrbNetService.Instance.GetPorts()).Select(a => a.Settings).ToArray();
            }
            _settingsProvider.SetAllUserSetting(settings);
        }

        
    }

    /// <summary>
    /// Treats two ports as the same when their VirtualPath matches, whatever their settings. The
    /// hash uses the same field, so it agrees with Equals in the Except calls above.
    /// </summary>
    public class PortInfoComparer : IEqualityComparer<PortInfo>
    {
        public bool Equals(PortInfo x, PortInfo y)
        {
            return x.VirtualPath == y.VirtualPath;
        }


        public int GetHashCode(PortInfo obj)
        {
            return obj.VirtualPath.GetHashCode();
        }
    }
}
