/*
 * View model for a Glide device window that wires device-specific widgets and a custom menu onto
 * the shared window base. The constructor checks and stores its services and adds three menu
 * actions: reset statistics and two report exports, each run on a background task. CreateDriver
 * overrides the base hook. It fetches the Glide driver into _glide, attaches configuration tracing
 * and fills Items with widgets that all share that driver. Every menu action reads _glide, so it
 * needs CreateDriver to have completed first. Dispose releases the widgets before the base.
 */
using System;
using System.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommonKit;
using Caliburn.Micro;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers;
using Net.Services.Errors;
using Net.Services.Trace;
using NLog;
using ElbeBex.Core;
using ElbeBex.Core.Profiles;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.RcuV2.FreqControl;
using ElbeBex.UrbNet;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;
using ElbeBex.View;
using ErrorCode = Net.Services.Errors.ErrorCode;

namespace ElbeBex.RcuV2
{
    public class GlideWindowViewModel : RcuBaseWindowViewModel
    {
        /// <summary>
        /// One logger for all instances; it records failures of the menu actions as warnings.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IUserSettingsProvider _settings;
        private readonly IUrbHost _host;
        private readonly IWindowManager _windowManager;
        private readonly IProfileStorage _profileStorage;
        private readonly IAuthService _authService;
        private readonly IMapService _map;
        private readonly TormenoTracer _tormenoTracer;
        /// <summary>
        /// Assigned only in CreateDriver and stays null until then.
        /// </summary>
        private IGlideV2 _glide;

        /// <summary>
        /// tormenoTracer, rcuTracer, info and deviceName are not null-checked here.
        /// </summary>
        public GlideWindowViewModel([NotNull] IUserSettingsProvider settings, IUrbHost host, IWindowManager windowManager, IProfileStorage profileStorage, IAuthService authService, IMapService map, RcuCTracer rcuTracer, TormenoTracer tormenoTracer, DeviceInfo info, string deviceName)
            : base(host, windowManager, profileStorage, authService, map, rcuTracer, tormenoTracer, info, deviceName)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            if (host == null)
            {
                throw new ArgumentNullException("host");
            }

            if (windowManager == null)
            {
                throw new ArgumentNullException("windowManager");
            }

            if (profileStorage == null)
            {
                throw new ArgumentNullException("profileStorage");
            }

            if (authService == null)
            {
                throw new ArgumentNullException("authService");
            }

            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            // Only the six arguments checked above are guaranteed non-null here; _tormenoTracer
            // may still be null and is passed on to the widgets unchanged.
            _settings = settings;
            _host = host;
            _windowManager = windowManager;
            _profileStorage = profileStorage;
            _authService = authService;
            _map = map;
            _tormenoTracer = tormenoTracer;

            // The menu is built once per window, so each item stays bound to this instance's
            // callbacks.
            CustomMenu.IsVisible = true;
            
            CustomMenu.DisplayName = RS.DmeWindowViewModel_DmeWindowViewModel_DisplayName;
            CustomMenu.Items.Add(new CallbackMenuItem(RS.DmeWindowViewModel_DmeWindowViewModel_ResetStatistic, ResetStatistic, true) { StaysOpenOnClick = false });
            CustomMenu.Items.Add(new CallbackMenuItem(RS.RcuV2_Control_Modes_Map, () =>
            {
                // ExportCmm is async void, so this task ends at its first await while the report
                // keeps running; the method handles its own exceptions.
                Task.Factory.StartNew(ExportCmm, TaskCreationOptions.LongRunning);
            })); 
            CustomMenu.Items.Add(new CallbackMenuItem(RS.RcuV2_Current_Values_Map, () =>
            {
                Task.Factory.StartNew(ExportTelem, TaskCreationOptions.LongRunning);
            })); 
        }
        
        /// <summary>
        /// Builds the telemetry report for the current device path and shows a busy state while the
        /// report is generated.
        /// </summary>
        private async void ExportTelem()
        {
            // The busy flag and message are set before the await and cleared in finally, so the
            // window leaves the busy state even when the report fails.
            IsBusy = true;
            StateMessage = RS.RcuV2_Create_A_Report;
            try
            {
                await PrintHelper.GlideGenerateTelemetryReport(_settings, _host, _glide.DevicePath);
            }
            catch (Exception e)
            {
                // A failure is only logged and the user gets no dialog, unlike ResetStatistic.
                _logger.Warn(e, string.Format("Error to create telemetry report:{0}", e.Message));
            }
            finally
            {
                IsBusy = false;
                StateMessage = null;
            }
        }
        
        /// <summary>
        /// Same flow as ExportTelem, but it produces the control modes map.
        /// </summary>
        private async void ExportCmm()
        {
            IsBusy = true;
            StateMessage = RS.RcuV2_Create_A_Report;
            try
            {
                await PrintHelper.GlideGenerateControlModesMap(_settings, _host, _glide.DevicePath);
            }
            catch (Exception e)
            {
                _logger.Warn(e, string.Format("Error to create control modes report:{0}", e.Message));
            }
            finally
            {
                IsBusy = false;
                StateMessage = null;
            }
        }
        
        /// <summary>
        /// Resets the counters of both kits of GlideMod and of MonDev, off the calling thread.
        /// </summary>
        private void ResetStatistic()
        {
            // might take a while
            Task.Factory.StartNew(async () =>
            {
                // The four resets run one after another; if one throws, the rest are skipped and a
                // single error is reported.
                try
                {
                    // сбросить кит1
                    await _glide.GlideMod.Kit1.ResetStatistic();

                    //сбросить кит2
                    await _glide.GlideMod.Kit2.ResetStatistic();

                    // сбросить мон. кит 1
                    await _glide.MonDev.Kit1.ResetStat(1);

                    // сбросить мон. кит 2
                    await _glide.MonDev.Kit2.ResetStat(1);
                }
                catch (Exception e)
                {
                    _logger.Warn(e, string.Format("Error to reset statistic for device:{0}", e.Message));
                    // Because this runs on a background task, the window manager is resolved
                    // through IoC at the moment of failure.
                    IoC.Get<IWindowManager>().ShowError(RS.LocalizerWindowViewModel_ResetStatistic_ErrorToResetStat_, e.Message, e);
                }
            });
        }

        protected override async Task<IBeacon> CreateDriver(string devicePath, CancellationToken cancelToken)
        {
            // _glide is stored before anything else, because the widgets and the menu actions
            // below all read it.
            _glide = await _host.GetGlideV2(devicePath);

            // The tracer reads the current user name lazily on each recorded action, and the
            // subscription ends when Cancel.Token is cancelled.
            _glide.Cfg.BaseInterface.OnRecordAction.Subscribe(
                new AutoCfgTracer(TracerFactory.GetTracerCfg(_host), () => _authService.CurrentUser.UserName),
                Cancel.Token);

            // All seven widgets share the same driver instance; the config grid and the power view
            // get a narrower set of services.
            Items.AddRange(new IWidget[] {
                new GlideTransmitGridViewModel(_glide, _authService, _map, _tormenoTracer),
                new GlideControlGridViewModel(_glide, _authService, _map, _tormenoTracer),
                new GlideModGridViewModel(_glide, _authService, _map, _tormenoTracer),
                new GlideModConfigGridViewModel(_glide, _authService, _map),
                new GlideFreqControlViewModel(_glide, _authService, _map, _tormenoTracer),
                new GlideModDeviceViewModel(_glide, _authService, _map, _tormenoTracer),
                new GlideModPowerViewModel(_glide)});
            

            return _glide;
        }

        public override void Dispose()
        {
            // Each widget is cast to IDisposable and null entries are skipped, so the widgets are
            // released before the base window disposes its own resources.
            foreach (var disposable in Items.Select(c => (IDisposable)c).IgnoreNulls())
            {
                disposable.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        /// Key that selects which stored profiles apply to this window.
        /// </summary>
        public override string ProfileType
        {
            get { return "Glide"; }
        }
    }
}
