/*
 * Window view model for an FFM device. The constructor stores the services, checks most of them
 * for null, and fills a custom menu with four actions. Each action starts on a long-running task.
 * CreateDriver gets the device info and the beacon from the host, then adds four widgets built on
 * that beacon. _beacon is set only in CreateDriver, so the menu actions need it to have run; any
 * failure they hit is caught and logged. The report exports also show a busy state while they run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.Core.Profiles;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.UrbNet;
using ElbeBex.View;
using CallbackMenuItem = ElbeBex.RcuV2.CallbackMenuItem;

namespace ElbeBex.RcuV2
{
    public class FfmWindowViewModel : RcuBaseWindowViewModel
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Used only to record a reboot request before the reboot command is sent.
        /// </summary>
        [NotNull] private readonly TormenoTracer _tracer;
        private readonly IUrbHost _host;
        private readonly IWindowManager _windowManager;
        private readonly IProfileStorage _profileStorage;
        private readonly IAuthService _authService;
        private readonly IMapService _map;
        /// <summary>
        /// Passed to the channels widget created in CreateDriver.
        /// </summary>
        private readonly TormenoTracer _tormenoTracer;
        private Net.Services.DeviceInfo _info;
        /// <summary>
        /// Assigned in CreateDriver. Before that, every menu action throws on it inside its try
        /// block, and the exception is logged.
        /// </summary>
        private IFfmBeacon _beacon;
        private readonly IUserSettingsProvider _settings;

        public FfmWindowViewModel(
        [NotNull] TormenoTracer tracer,
        [NotNull] IUserSettingsProvider settings,
        [NotNull] IUrbHost host,
        [NotNull] IWindowManager windowManager,
        [NotNull] IProfileStorage profileStorage,
        [NotNull] IAuthService authService,
        [NotNull] IMapService map,
        [NotNull] RcuCTracer rcuTracer,
        [NotNull] TormenoTracer tormenoTracer,
        ElbeBex.UrbNet.DeviceInfo info,
        string deviceName)
            : base(host, windowManager, profileStorage, authService, map, rcuTracer, tormenoTracer, info, deviceName)
        {
            // settings and tormenoTracer are not checked here, although they are marked
            // NotNull.
            if (tracer == null) throw new ArgumentNullException("tracer");
            if (host == null) throw new ArgumentNullException("host");
            if (windowManager == null) throw new ArgumentNullException("windowManager");
            if (profileStorage == null) throw new ArgumentNullException("profileStorage");
            if (authService == null) throw new ArgumentNullException("authService");
            if (map == null) throw new ArgumentNullException("map");
            _tracer = tracer;
            _host = host;
            _settings = settings;
            _windowManager = windowManager;
            _profileStorage = profileStorage;
            _authService = authService;
            _map = map;
            _tormenoTracer = tormenoTracer;
            // Each item's callback hands its method to Task.Factory.StartNew with LongRunning, so
            // the click handler returns right away.
            CustomMenu.IsVisible = true;
            CustomMenu.DisplayName = RS.FfmWindowViewModel_FfmWindowViewModel_DisplayName;
            CustomMenu.Items.Add(new CallbackMenuItem(RS.RcuV2_Control_Modes_Map, () =>
            {
                // ExportCmm is async void, so the started task ends at its first await, not when
                // the report is done; the task is not kept.
                Task.Factory.StartNew(ExportCmm, TaskCreationOptions.LongRunning);
            }));

            CustomMenu.Items.Add(new CallbackMenuItem(RS.RcuV2_Current_Values_Map, () =>
            {
                Task.Factory.StartNew(ExportTelem, TaskCreationOptions.LongRunning);
            }));
            CustomMenu.Items.Add(new CallbackMenuItem(RS.FfmWindowViewModel_FfmWindowViewModel_Reboot, () =>
            {
                Task.Factory.StartNew(RebootDevice, TaskCreationOptions.LongRunning);
            }));
            CustomMenu.Items.Add(new CallbackMenuItem(RS.FfmWindowViewModel_FfmWindowViewModel_ResetStat, () =>
            {
                Task.Factory.StartNew(ClearStatistic, TaskCreationOptions.LongRunning);
            }));

        }

        /// <summary>
        /// The trace entry is written first. If tracing throws, the reboot command is never sent
        /// and the error goes to the catch.
        /// </summary>
        private async void RebootDevice()
        {
            try
            {
                await
                    _tracer.RCUv2RebootDevice(
                        AuthServiceHelper.GetUserName(_authService),
                        _beacon.DevicePath);
                await _beacon.Ffm.Reboot(CancellationToken.None);
            }
            catch (Exception e)
            {
                // If _beacon is still null because the driver was not created, the device id is
                // left out of the log.
                _logger.Error(e,
                    $"{(_beacon == null ? (object)null : _map.GetDeviceId(_beacon.DevicePath))}: Exception occure when reboot device:{e.Message}");
                // The error is shown in a dialog with the reboot caption and the exception
                // message.
                IoC.Get<IWindowManager>().ShowError(RS.FfmWindowViewModel_RebootDevice_ErrorCaption, e.Message);
            }
        }

        /// <summary>
        /// Same pattern as RebootDevice without the trace step. Errors are logged with the device
        /// id when the beacon exists, and shown under the statistics caption.
        /// </summary>
        private async void ClearStatistic()
        {
            try
            {
                await _beacon.Ffm.ResetStat(CancellationToken.None);
            }
            catch (Exception e)
            {
                _logger.Error(e,
                    $"{(_beacon == null ? (object)null : _map.GetDeviceId(_beacon.DevicePath))}: Exception occure when reboot device:{e.Message}");
                IoC.Get<IWindowManager>().ShowError(RS.FfmWindowViewModel_ClearStatistic_ErrorCaption, e.Message);
            }
        }

        /// <summary>
        /// IsBusy and StateMessage are reset whether the report succeeds or fails; failures are
        /// logged.
        /// </summary>
        private async void ExportTelem()
        {
            IsBusy = true;
            StateMessage = RS.RcuV2_Create_A_Report;
            try
            {
                await PrintHelper.FfmGenerateTelemetryReport(_settings, _host, _beacon.DevicePath);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception occure when create telemetry report:{e.Message}");
            }
            finally
            {
                IsBusy = false;
                StateMessage = null;
            }
        }

        /// <summary>
        /// Same flow as ExportTelem, but it builds the control-modes map. IsBusy and StateMessage
        /// are cleared in finally either way.
        /// </summary>
        private async void ExportCmm()
        {
            IsBusy = true;
            StateMessage = RS.RcuV2_Create_A_Report;
            try
            {
                await PrintHelper.FfmGenerateControlModesMap(_settings, _host, _beacon.DevicePath);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Exception occure when create control modes report:{e.Message}");
            }
            finally
            {
                IsBusy = false;
                StateMessage = null;
            }
        }

        /// <summary>
        /// Order matters: device info, then the awaited beacon, then four widgets that all share
        /// that beacon. Three get its Ffm part and one the beacon itself. The cancel token is not
        /// passed on.
        /// </summary>
        protected override async Task<IBeacon> CreateDriver(string devicePath, CancellationToken cancelToken)
        {
            _info = _map.GetDevice(devicePath);
            _beacon =
                await FfmBeaconHelper.GetFfmBeacon(_host, devicePath);
            Items.AddRange(new IWidget[]
                             {
                                 new FfmChannelsViewModel(_beacon, _authService, _map,_tormenoTracer),
                                 new FfmSidCodeConfigViewModel(_beacon.Ffm, _authService, _map),
                                 new FfmSidCodeViewModel(_beacon),
                                 new FfmConfigViewModel(_beacon.Ffm, _authService, _map)
                             });
            return _beacon;
        }

        public override string ProfileType
        {
            // Fixed profile type key for FFM windows.
            get { return "FFMRev2"; }
        }
    }
}
