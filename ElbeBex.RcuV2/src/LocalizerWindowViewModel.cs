/*
 * Window view model for a localizer device, built on RcuBaseWindowViewModel. The constructor
 * checks its dependencies and fills the custom menu with a statistics reset and two report
 * exports. CreateDriver loads the ILocalizerV2 into _loc, routes its configuration record actions
 * to a tracer, adds five widget view models to Items and returns the device as the beacon. Every
 * menu action reads _loc, so the actions work only after CreateDriver has run; Dispose releases
 * the widgets before the base.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Net.Services.Beacons;
using ElbeBex.Core;
using Net.Services;
using ElbeBex.Core.Profiles;
using Net.Services.Trace;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.RcuV2.FreqControl;
using ElbeBex.UrbNet;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;
using ElbeBex.View;
using Net.Services.Drivers;
using CommonKit;

namespace ElbeBex.RcuV2
{
    public class LocalizerWindowViewModel : RcuBaseWindowViewModel
    {
        private readonly IUserSettingsProvider _settings;
        private readonly IUrbHost _host;
        private readonly IAuthService _authService;
        private readonly IMapService _map;
        private readonly TormenoTracer _tormenoTracer;
        /// <summary>
        /// Set only in CreateDriver, and read by every menu action and widget.
        /// </summary>
        private ILocalizerV2 _loc;

        public LocalizerWindowViewModel([NotNull] IUserSettingsProvider settings, IUrbHost host, IWindowManager windowManager, IProfileStorage profileStorage,
            IAuthService authService, IMapService map, RcuCTracer rcuTracer, TormenoTracer tormenoTracer, DeviceInfo info, string deviceName)
            : base(host, windowManager, profileStorage, authService, map, rcuTracer, tormenoTracer, info, deviceName)
        {
            // Each missing dependency throws ArgumentNullException naming it; the tracers, info
            // and deviceName are passed on unchecked.
            if(settings==null)
                throw new ArgumentNullException("settings");
            if (host == null)
                throw new ArgumentNullException("host");
            if (windowManager == null)
                throw new ArgumentNullException("windowManager");
            if (profileStorage == null)
                throw new ArgumentNullException("profileStorage");
            if (authService == null)
                throw new ArgumentNullException("authService");
            if (map == null)
                throw new ArgumentNullException("map");

            _settings = settings;
            _host = host;
            _authService = authService;
            _map = map;
            _tormenoTracer = tormenoTracer;
            CustomMenu.IsVisible = true;
            CustomMenu.DisplayName = RS.DmeWindowViewModel_DmeWindowViewModel_DisplayName;
            CustomMenu.Items.Add(new CallbackMenuItem(RS.DmeWindowViewModel_DmeWindowViewModel_ResetStatistic, ResetStatistic, true) { StaysOpenOnClick = false });
            // StartNew runs an async void method, so the returned task completes at the method's
            // first await, not when the report is finished; progress shows only through IsBusy and
            // StateMessage.
            CustomMenu.Items.Add(new CallbackMenuItem(RS.RcuV2_Control_Modes_Map, () => Task.Factory.StartNew(ExportCmm, TaskCreationOptions.LongRunning)));
            CustomMenu.Items.Add(new CallbackMenuItem(RS.RcuV2_Current_Values_Map, () => Task.Factory.StartNew(ExportTelem, TaskCreationOptions.LongRunning)));
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// async void: an exception from the report generation is not observed by the caller, so it
        /// is logged here and IsBusy is cleared.
        /// </summary>
        private async void ExportTelem()
        {
            try
            {
                // These are set before the await and cleared in finally, so the busy state ends
                // whether the report succeeds or throws.
                IsBusy = true;
                StateMessage = RS.RcuV2_Create_A_Report;
                await PrintHelper.LocGenerateTelemetryReport(_settings, _host, _loc.DevicePath);
            }
            catch (Exception e)
            {
                _logger.Warn(e, $"Error to create report:{e.Message}");
            }
            finally
            {
                IsBusy = false;
                StateMessage = null;
            }
        }

        /// <summary>
        /// Uses the same busy-state pattern as ExportTelem, for the control modes map report.
        /// </summary>
        private async void ExportCmm()
        {
            try
            {
                IsBusy = true;
                StateMessage = RS.RcuV2_Create_A_Report;
                await PrintHelper.LocGenerateControlModesMap(_settings, _host, _loc.DevicePath);
            }
            catch (Exception e)
            {
                _logger.Warn(e, $"Error to create report:{e.Message}");
            }
            finally
            {
                IsBusy = false;
                StateMessage = null;
            }
        }

        private void ResetStatistic()
        {
            // The resets run off the calling thread in order; the first one that throws skips the
            // rest, and its error is logged and shown in an error dialog.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _loc.LocModNC.Kit1.ResetStat();
                    _loc.LocModNC.Kit2.ResetStat();
                    _loc.LocModWC.Kit1.ResetStat();
                    _loc.LocModWC.Kit2.ResetStat();
                    _loc.MonDev.Kit1.ResetStat(1);
                    _loc.MonDev.Kit2.ResetStat(1);
                }
                catch (Exception e)
                {
                    _logger.Warn(e, $"Error to reset statistic for device:{e.Message}");
                    IoC.Get<IWindowManager>().ShowError(RS.LocalizerWindowViewModel_ResetStatistic_ErrorToResetStat_, e.Message, e);
                }
            });
        }
      
        protected override async Task<IBeacon> CreateDriver(string devicePath, CancellationToken cancelToken)
        {
            // This must come first, because the subscription and every widget below read _loc.
            _loc = await LocalizerV2Helper.GetLocalizerV2(_host, devicePath);
            // The subscription ends with the base's Cancel token; the user name is read through a
            // lambda, so each record gets whoever is the current user when it is written.
            _loc.Cfg.BaseInterface.OnRecordAction.Subscribe(new AutoCfgTracer(TracerFactory.GetTracerCfg(_host),
                    () => _authService.CurrentUser.UserName),
                Cancel.Token);
            Items.AddRange(new IWidget[]
            {
                new LocModGridViewModel(_loc, _authService, _map, _tormenoTracer),
                new LocTransmitGridViewModel(_loc, _authService, _map, _tormenoTracer),
                new LocControlGridViewModel(_loc, _authService, _map, _tormenoTracer),
                new LocModConfigGridViewModel(_loc, _authService, _map),
                new LocFreqControlViewModel(_loc, _authService, _map, _tormenoTracer)
            });
            return _loc;
        }

        public override void Dispose()
        {
            // IgnoreNulls skips empty slots; the widgets are disposed before base.Dispose runs.
            foreach (var item in Items.IgnoreNulls())
                item.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Constant profile type key that this window reports to the base.
        /// </summary>
        public override string ProfileType { get { return "Localizer"; } }
    }
}
