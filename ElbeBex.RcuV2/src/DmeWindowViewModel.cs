/*
 * Runs a DME device window on top of RcuBaseWindowViewModel. The constructor checks and stores its
 * services and fills a custom menu with a statistics reset and two report exports. CreateDriver
 * gets the IDmeV2M1 for a device path, keeps it in _dme, attaches a configuration tracer and adds
 * the seven widgets that show the device. The menu actions all read _dme, so they rely on
 * CreateDriver having run. Dispose disposes every widget that is IDisposable before the base
 * cleanup.
 */
namespace ElbeBex.RcuV2
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using CommonKit;

    using Net.Services;
    using Net.Services.Beacons;
    using Net.Services.Trace;

    using NLog;

    using ElbeBex.Core;
    using ElbeBex.Core.Profiles;
    using ElbeBex.RcuV2.Annotations;
    using ElbeBex.UrbNet;
    using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;
    using ElbeBex.View;

    public class DmeWindowViewModel : RcuBaseWindowViewModel
    {
        private readonly IUserSettingsProvider _settings;

        private readonly IUrbHost _host;

        private IDmeV2M1 _dme;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly IAuthService _authService;

        private readonly IMapService _map;

        private readonly TormenoTracer _tormenoTracer;

        public DmeWindowViewModel([NotNull] IUserSettingsProvider settings, [NotNull] IUrbHost host,
            IWindowManager windowManager, IProfileStorage profileStorage, IAuthService authService, IMapService map,
            RcuCTracer rcuTracer, [NotNull] TormenoTracer tormenoTracer, DeviceInfo info, string deviceName)
        : base(host, windowManager, profileStorage, authService, map, rcuTracer, tormenoTracer, info, deviceName)
        {
            // Only settings, host and tormenoTracer are checked; authService and map are stored as
            // given.
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }

            if (tormenoTracer == null)
            {
                throw new ArgumentNullException(nameof(tormenoTracer));
            }

            this._settings = settings;
            this._host = host;
            this._authService = authService;
            this._map = map;
            this._tormenoTracer = tormenoTracer;
            
            this.CustomMenu.IsVisible = true;
            this.CustomMenu.DisplayName = RS.DmeWindowViewModel_DmeWindowViewModel_DisplayName;
            // The reset item runs ResetStatistic directly, and the menu closes once it is clicked.
            this.CustomMenu.Items.Add(new CallbackMenuItem(RS.DmeWindowViewModel_DmeWindowViewModel_ResetStatistic, this.ResetStatistic, true) { StaysOpenOnClick = false });
            // Report exports start on a LongRunning task, so the menu click returns at once; the
            // two items differ only in which report they produce.
            this.CustomMenu.Items.Add(new CallbackMenuItem(RS.RcuV2_Control_Modes_Map, () => { Task.Factory.StartNew(this.ExportCmm, TaskCreationOptions.LongRunning); }));
            this.CustomMenu.Items.Add(new CallbackMenuItem(RS.RcuV2_Current_Values_Map, () => { Task.Factory.StartNew(this.ExportTelem, TaskCreationOptions.LongRunning); }));
        }

        /// <summary>
        /// Marks the window busy and shows a status message while the report is made. Errors are
        /// logged and not rethrown, since this async void method has no caller to observe them. The
        /// finally block clears the busy state either way.
        /// </summary>
        private async void ExportTelem()
        {
            this.IsBusy = true;
            this.StateMessage = RS.RcuV2_Create_A_Report;
            try
            {
                await PrintHelper.DmeGenerateTelemetryReport(this._settings, this._host, this._dme.DevicePath);
            }
            catch (Exception error)
            {
                this._logger.Error(error, $"Error export telemetry report:{error.Message}");
            }
            finally
            {
                this.IsBusy = false;
                this.StateMessage = null;
            }
        }

        private async void ExportCmm()
        {
            this.IsBusy = true;
            this.StateMessage = RS.RcuV2_Create_A_Report;
            try
            {
                await PrintHelper.DmeGenerateControlModesMap(this._settings, this._host, this._dme.DevicePath);
            }
            catch (Exception error)
            {
                this._logger.Error(error, $"Error export control modes report:{error.Message}");
            }
            finally
            {
                this.IsBusy = false;
                this.StateMessage = null;
            }
        }

        /// <summary>
        /// Resets all statistics on both kits at the same time. A timeout is ignored without
        /// notice; any other error is logged and shown to the user through the IWindowManager
        /// resolved from IoC.
        /// </summary>
        private async void ResetStatistic()
        {
            try
            {
                await Task.WhenAll(this._dme.Cdme.Kit1.ResetAllStat(), this._dme.Cdme.Kit2.ResetAllStat());
            }
            catch (TimeoutException)
            {

            }
            catch (Exception error)
            {
                this._logger.Error(error, $"Error reset statistic CDME:{error.Message}");
                IoC.Get<IWindowManager>().ShowError(RS.DmeWindowViewModel_ResetStatistic_Caption, RS.DmeWindowViewModel_ResetStatistic_Msg, error);
            }
        }

        protected override async Task<IBeacon> CreateDriver(string devicePath, CancellationToken cancelToken)
        {
            // _dme is set before the widgets are built because each of them takes it.
            this._dme = await DmeV2M1Helper.GetDmeV2M1(this._host, devicePath);
            // Configuration record actions go to an AutoCfgTracer. The lambda reads the user name
            // at each call rather than once, and the subscription ends when this.Cancel is
            // cancelled.
            this._dme.Cfg.BaseInterface.OnRecordAction.Subscribe(new AutoCfgTracer(TracerFactory.GetTracerCfg(this._host), () => this._authService.CurrentUser.UserName), this.Cancel.Token);
            // Three widgets cover the whole device; the scheme and shape widgets are added once
            // per kit.
            this.Items.AddRange(new IWidget[]
            {
                new DmeV21TransmitViewModel(this._dme, this._map, this._authService, this._tormenoTracer),
                new DmeV21ImpulseViewModel(this._dme, this._map, this._authService, this._tormenoTracer),
                new DmeV21ReceiverViewModel(this._dme, this._map, this._authService, this._tormenoTracer),
                new DmeV21ImpulseSchemeViewModel(this._dme, DmeV21KitEnum.Kit1),
                new DmeV21ImpulseSchemeViewModel(this._dme, DmeV21KitEnum.Kit2),
                new DmeV21ShapeViewModel(this._dme, DmeV21KitEnum.Kit1),
                new DmeV21ShapeViewModel(this._dme, DmeV21KitEnum.Kit2)
            });
            return this._dme;
        }

        public override void Dispose()
        {
            // Items that do not implement IDisposable become null in the cast and are skipped.
            foreach (var item in this.Items.Select(c => c as IDisposable).IgnoreNulls())
            {
                item.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        /// Profile type key for this window.
        /// </summary>
        public override string ProfileType => "DMEv21";
    }
}
