/*
 * Grid cell for one receiver efficiency parameter of one kit. It displays the live Min, Max and
 * Current statistics, and lets the user edit the configured Down, Up and Mid limits, the warning
 * percent and the alarm flag. The tracer, device path and auth service go to
 * LimitGridCellWithTrace, which calls the overrides here to pull values from statistic and
 * configuration lists and to write edits. Each write fetches the full receiver configuration for
 * the kit, changes the one item for this parameter, writes the list back, applies the device
 * configuration and returns the edited list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CommonKit;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.Core;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.CDMEv21;
using Net.Services.CfgDmeV21;
using Net.Services.Trace;
using NLog;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Ячейка таблицу для отображения/редактирования эффективности приемника
    /// </summary>
    public class DmeV21ReceiverEfficiencyCell : LimitGridCellWithTrace<IReadOnlyList<ReceiverSensStat>, IReadOnlyList<CDMEv21ReceiverSens>>
    {
        [NotNull]
        private readonly IDmeV2M1 _dme;

        /// <summary>
        /// Kit and efficiency parameter select the statistic and configuration item that this cell
        /// reads and edits.
        /// </summary>
        private readonly DmeV21KitEnum _kit;
        private readonly DmeV21RecieverEfficiencyParam _param;

        [NotNull]
        private readonly IAuthService _authService;

        [NotNull]
        private readonly IMapService _map;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// DisplayName is taken from the kit and FormatString from the parameter, so rows of one
        /// parameter share number formatting and differ only in label.
        /// </summary>
        public DmeV21ReceiverEfficiencyCell(
            [NotNull] IDmeV2M1 dme,
            DmeV21KitEnum kit, DmeV21RecieverEfficiencyParam param,
            [NotNull] IAuthService authService,
            [NotNull] IMapService map, TormenoTracer tracer)
            : base(tracer, dme.DevicePath, authService)
        {
            if (dme == null) throw new ArgumentNullException("dme");
            if (authService == null) throw new ArgumentNullException("authService");
            if (map == null) throw new ArgumentNullException("map");
            // Guards against an integer cast to the parameter enum that names no member, since the
            // parameter is a lookup key for both statistics and configuration.
            if (!Enum.IsDefined(typeof(DmeV21RecieverEfficiencyParam), param))
                throw new InvalidEnumArgumentException("param", (int)param, typeof(DmeV21RecieverEfficiencyParam));


            _dme = dme;
            _kit = kit;
            _param = param;
            _authService = authService;
            _map = map;

            FormatString = DmeV2M1Helper.GetFormatString(param);
            DisplayName = DmeV2M1Helper.GetDisplayName(kit);

        }
        #region Overrides of LimitGridCellWithTrace<IReadOnlyList<ReceiverSensStat>,IReadOnlyList<CDMEv21ReceiverSens>>

        /// <summary>
        /// Поведение при ошибке записи
        /// </summary>
        protected override void LogEditError(Exception ex)
        {
            // Failure is only logged, with device path, map display name, kit, parameter and user;
            // no dialog is shown.
            _logger.Error(
                   ex,
                "Error to edit complex {0}({1}) configuration '{2}' '{3}' by {4}",
                _dme.DevicePath,
                _map.GetDevice(_dme.DevicePath)?.DisplayName,
                _kit, _param,
                _authService.CurrentUser?.UserName);
        }

        /// <summary>
        /// Поведение при успешной записи
        /// </summary>
        protected override void LogEditSuccess(
            Change<double?> minChange,
            Change<double?> maxChange,
            Change<double?> avgChange,
            Change<double> warnChange,
            Change<bool> controlChange)
        {
            // After the base logging, one info entry records each field as old=>new. For example,
            // warn moving from 5 to 10 is logged as "warn:5=>10", and a null min prints nothing
            // before the arrow.
            base.LogEditSuccess(minChange, maxChange, avgChange, warnChange, controlChange);

            _logger.Info(
                string.Format(
                    "User '{0}' edit complex {1}({2}) configuration '{3}' '{4}': \n",
                    _authService.CurrentUser?.UserName,
                    _dme.DevicePath,
                    _map.GetDevice(_dme.DevicePath)?.DisplayName,
                _kit, _param) +
                string.Format("min:{0}=>{1}\n", minChange.OldValue, minChange.NewValue) +
                string.Format("max:{0}=>{1}\n", maxChange.OldValue, maxChange.NewValue) +
                string.Format("avg:{0}=>{1}\n", avgChange.OldValue, avgChange.NewValue) +
                string.Format("warn:{0}=>{1}\n", warnChange.OldValue, warnChange.NewValue) +
                string.Format("control:{0}=>{1}\n", controlChange.OldValue, controlChange.NewValue));
        }

        /// <summary>
        /// Специфическая логика выбора RTT параметров
        /// </summary>
        protected override bool InternalSelectRtt(IReadOnlyList<ReceiverSensStat> data, out double min, out double max, out double avg)
        {
            // Statistics are converted to double and Current stands in for the average. IsVisible
            // follows the statistic's enabled flag, and the method returns true every time.
            var stat = DmeV2M1Helper.GetStatistic(data, _param);
            min = (double)stat.Min;
            max = (double)stat.Max;
            avg = (double)stat.Current;

            IsVisible = stat.IsEnabled;
            return true;
        }

        /// <summary>
        /// Специфическая логика выбора параметров конфигурации
        /// </summary>
        protected override void InternalSelectCfg(IReadOnlyList<CDMEv21ReceiverSens> data, out double max, out double min, out double avg, out double warn, out bool control)
        {
            // Mapped in the order of the out parameters: Up to max, Down to min, Mid to avg.
            // control is true only for Enabled.
            var item = DmeV2M1Helper.GetConfiguration(data, _param);

            max = (double)item.Up;
            min = (double)item.Down;
            avg = (double)item.Mid;
            warn = item.WarningPercent;
            control = item.AlarmEnable == CDMEv21AlarmEnabledEnum.Enabled;
        }

        /// <summary>
        /// Записать данные в устройство 
        /// </summary>
        protected override async System.Threading.Tasks.Task<IReadOnlyList<CDMEv21ReceiverSens>> InternalCommitChanges(double? min, double? max, double? avg, int warn, bool control)
        {
            // The whole kit configuration is fetched because the setter takes the full list, so
            // all other items go back as read.
            var cfg = await DmeV2M1Helper.GetReceiverConfiguration(_dme, _kit);
            var item = DmeV2M1Helper.GetConfiguration(cfg, _param);

            // Alarm flag and warning percent are set on every commit, while min, max and avg each
            // replace the stored limit only when non-null.
            item.AlarmEnable = control
                ? CDMEv21AlarmEnabledEnum.Enabled
                : CDMEv21AlarmEnabledEnum.Disabled;

            if (min.HasValue)
                item.Down = (decimal)min.Value;

            if (max.HasValue)
                item.Up = (decimal)max.Value;

            if (avg.HasValue)
                item.Mid = (decimal)avg.Value;
            item.WarningPercent = warn;

            // Apply follows the completed write, and the returned list holds the edited item.
            await DmeV2M1Helper.SetReceiverConfiguration(_dme, _kit, cfg);
            await _dme.Cfg.Apply();

            return cfg;
        }

        /// <summary>
        /// Ручной вызов синхронизации RTT
        /// </summary>
        protected override async System.Threading.Tasks.Task<double> InternalManualGetRttValue()
        {
            // On a manual refresh, the kit's receiver statistics are read from the device and only
            // this parameter's Current value is returned.
            var value = await DmeV2M1Helper.GetRecieverRtt(_dme, _kit);
            return (double)DmeV2M1Helper.GetStatistic(value, _param).Current;
        }
        #endregion
    }
}
