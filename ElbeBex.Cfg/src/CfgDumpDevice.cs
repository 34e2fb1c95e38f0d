/*
 * Backs the configuration dump feature, which saves a device's configuration to a file or loads it
 * back. A shared MEF device-browser link offers the feature to users holding
 * OpenCfgDumpPermission, for devices implementing "CFG". On use it resolves a new window model,
 * calls OpenDevice to fill the titles from the infrastructure device map, and then shows the
 * window. Backup and Restore each ask for a file path, record the operation through the tracer,
 * mark the window busy, run the service call on a long-running task, and report success or error.
 * CanClose refuses to close the window while it is busy.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Cfg
{
    #region Window

    [Export(typeof(IDeviceAppLink))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CfgDumpDeviceLink : IDeviceAppLink
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;

        /// <summary>
        /// Places this entry in the maintenance group, unlike the editor link.
        /// </summary>
        public DeviceAppGroup Group { get; } = DeviceAppGroup.Maintenance;

        [ImportingConstructor]
        public CfgDumpDeviceLink(IWindowManager windowManager, IAuthService authService)
        {
            ImageResourceLoader.EnsureImageLoaded();
            _windowManager = windowManager;
            _authService = authService;

            Title = RS.CfgDumpDeviceLink_CfgDumpDeviceLink_Title;
            Description = RS.CfgDumpDeviceLink_CfgDumpDeviceLink_Desc;
            Icon = Application.Current.Resources["appbar_archive"];
        }

        public object Icon { get; private set; }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public int OrderNumber { get; private set; }

        public void Execute(DeviceInfo info)
        {
            var vm = IoC.Get<CfgDumpWindowViewModel>();
            // OpenDevice runs synchronously before ShowWindow and blocks on the device-map lookup,
            // so the window already has its title when it appears.
            vm.OpenDevice(info);
            _windowManager.ShowWindow(vm);
        }

        public bool CanExecute(DeviceInfo deviceInfo)
        {
            return true;
        }

        public bool CheckDevice(DeviceInfo deviceInfo)
        {
            return _authService.Accept(OpenCfgDumpPermission.ID) &&
                deviceInfo.ImplementIfc.Contains("CFG");
        }
    }

    /// <summary>
    /// With NonShared creation every IoC.Get returns a new instance, so each opened device gets its
    /// own window and its own state.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CfgDumpWindowViewModel : Screen
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _auth;

        private DeviceInfo _device;
        private string _deviceTitle;
        private string _deviceDescription;

        private bool _canBackup;
        private bool _canRestore;

        private readonly ICfgDumpService _svc;
        private readonly Net.Services.Trace.CfgTracer _tracer;
        private Net.Services.Trace.TormenoTracer _tracerTormeno;

        [ImportingConstructor]
        public CfgDumpWindowViewModel(IWindowManager windowManager, Net.Services.IUrbHost host, IAuthService auth)
        {
            _windowManager = windowManager;
            _auth = auth;
            // Both Backup and Restore use this service, taken from the UrbNetService singleton.
            _svc = UrbNetService.Instance.GetCfgDump();
            _tracer = Net.Services.Trace.TracerFactory.GetTracerCfg(host as Net.Services.IUrbHost);
            _tracerTormeno = Net.Services.Trace.TracerFactory.GetTracerTormeno(host as Net.Services.IUrbHost);
            DisplayName = RS.CfgDumpWindowViewModel_CfgDumpWindowViewModel_DisplayName;
            CanBackup = true;
            CanRestore = true;
            IsBusy = false;
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
        }

        #region Properties

        public string DeviceTitle
        {
            get { return _deviceTitle; }
            set
            {
                if (value == _deviceTitle) return;
                _deviceTitle = value;
                NotifyOfPropertyChange(() => DeviceTitle);
            }
        }

        public string DeviceDescription
        {
            get { return _deviceDescription; }
            set
            {
                if (value == _deviceDescription) return;
                _deviceDescription = value;
                NotifyOfPropertyChange(() => DeviceDescription);
            }
        }

        private string _stateCaption;
        public string StateCaption
        {
            get { return _stateCaption; }
            set
            {
                if (value == _stateCaption) return;
                _stateCaption = value;
                NotifyOfPropertyChange(() => StateCaption);
            }
        }

        private string _stateMessage;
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

        private bool _isBusy;
        /// <summary>
        /// Keeps IsNotBusy as the inverse each time IsBusy changes value, for bindings that need
        /// the negated flag.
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

        private bool _isNotBusy;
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

        #endregion

        /// <summary>
        /// Blocks on the device-map task through Result. A null path falls back to the device's
        /// DisplayName. Otherwise the segments are joined with dots, so "A", "B", "C" become
        /// "A.B.C" and the window is titled "&lt;dump title&gt;: A.B.C".
        /// </summary>
        public void OpenDevice(DeviceInfo info)
        {
            _device = info;

            var deviceMapService = UrbNetService.Instance.CreateService<IInfraDeviceMapService>();
            var path = deviceMapService.GetDeviceFullName(info.VirtualPath).Result;

            var nm = path == null ? info.DisplayName : string.Join(".", path);
            DisplayName = string.Format("{0}: {1}", RS.CfgDumpWindowViewModel_CfgDumpWindowViewModel_DisplayName, nm);
            DeviceTitle = nm;
            DeviceDescription = info.Description;
        }

        /// <summary>
        /// SetBusy and SetNotBusy are used as a pair. SetNotBusy also clears the caption and
        /// message shown while an operation runs.
        /// </summary>
        private void SetBusy(string caption, string message)
        {
            IsBusy = true;
            StateCaption = caption;
            StateMessage = message;
        }

        private void SetNotBusy()
        {
            IsBusy = false;
            StateCaption = null;
            StateMessage = null;
        }

        /// <summary>
        /// While a backup or restore runs the callback gets false, which keeps the window open.
        /// </summary>
        public override void CanClose(System.Action<bool> callback)
        {
            // Runs on every close request, including the ones that are refused below.
            _windowManager.BackToShell();
            if (IsBusy) { callback(false); return; }
            base.CanClose(callback);
        }


        #region Commands

        /// <summary>
        /// By Caliburn.Micro naming convention this guards the Backup action. It is set to true in
        /// the constructor and changed nowhere else.
        /// </summary>
        public bool CanBackup
        {
            get { return _canBackup; }
            set
            {
                if (value.Equals(_canBackup)) return;
                _canBackup = value;
                NotifyOfPropertyChange(() => CanBackup);
            }
        }

        /// <summary>
        /// Runs as async void, called by the view. Any exception thrown after the dialog is caught
        /// here and shown as an error.
        /// </summary>
        public async void Backup()
        {
            var path = _windowManager.ShowSaveFileDialog(RS.CfgDumpWindowViewModel_Backup_DlgTitle);
            // A cancelled dialog returns before the try block, so the busy state is never touched.
            if (path == null) return;

            try
            {
                // A return here still passes through the finally block, which resets the busy
                // state.
                if (_device == null) return;

                // The trace is awaited before SetBusy. If tracing fails, control goes to the error
                // branch and the backup never starts.
                await _tracerTormeno.CfgBinaryBackup(_auth.GetUserName(), _device.VirtualPath, path);

                SetBusy(RS.CfgDumpWindowViewModel_Backup_ProcCap, RS.CfgDumpWindowViewModel_Backup_ProcMsg);

                // The service task is waited on inside a long-running task so the UI thread stays
                // free. Wait wraps any service failure in an AggregateException, which the catch
                // below displays.
                await Task.Factory.StartNew(() => _svc.BackupToFile(_device.VirtualPath, path).Wait(), TaskCreationOptions.LongRunning);
                IoC.Get<IWindowManager>().ShowInfo(RS.CfgDumpWindowViewModel_Backup_CompleteCap, RS.CfgDumpWindowViewModel_Backup_CompleteMsg);
            }
            catch (System.Exception ex)
            {
                _windowManager.ShowError(RS.CfgDumpWindowViewModel_Backup_ErrorCap,
                    RS.CfgDumpWindowViewModel_Backup_ErrorMsg, ex);
            }
            finally
            {
                // Clears the busy state after success, failure or an early return, so CanClose
                // lets the window close again.
                SetNotBusy();
            }
        }

        /// <summary>
        /// Caliburn.Micro guard for the Restore action. It is set to true in the constructor and
        /// changed nowhere else.
        /// </summary>
        public bool CanRestore
        {
            get { return _canRestore; }
            set
            {
                if (value.Equals(_canRestore)) return;
                _canRestore = value;
                NotifyOfPropertyChange(() => CanRestore);
            }
        }

        /// <summary>
        /// Follows the same steps as Backup, but uses an open-file dialog and RestoreFromFile. It
        /// reuses the backup completion caption and the backup error texts.
        /// </summary>
        public async void Restore()
        {
            var path = _windowManager.ShowOpenFileDialog(RS.CfgDumpWindowViewModel_Restore_DlgTitle);
            if (path == null) return;

            try
            {
                if (_device == null) return;

                // As in Backup, a tracing failure stops the restore before the window turns busy.
                await _tracerTormeno.CfgBinaryRestore(_auth.GetUserName(), _device.VirtualPath, path);

                SetBusy(RS.CfgDumpWindowViewModel_Restore_Cap, RS.CfgDumpWindowViewModel_Restore_Msg);

                await Task.Factory.StartNew(() => _svc.RestoreFromFile(_device.VirtualPath, path).Wait(), TaskCreationOptions.LongRunning);
                IoC.Get<IWindowManager>().ShowInfo(RS.CfgDumpWindowViewModel_Backup_CompleteCap, RS.CfgDumpWindowViewModel_Restore_CompleteMsg);
            }
            catch (System.Exception ex)
            {
                _windowManager.ShowError(RS.CfgDumpWindowViewModel_Backup_ErrorCap,
                    RS.CfgDumpWindowViewModel_Backup_ErrorMsg, ex);
            }
            finally
            {
                SetNotBusy();
            }
        }

        #endregion
    }

    #endregion
}
