/*
 * Shows one transmitter parameter of one DME kit in the limits grid and writes edited limits back
 * to the device. The readings come from a TransmitterStat and the limits from a
 * CDMEv21TransmitterBound. DmeV2M1Helper picks the statistic or configuration item that matches
 * _param in both. A commit re-reads the kit's whole transmitter configuration and changes only
 * this parameter's item. It then writes the configuration back and applies it. Each outcome is
 * logged with the device path, its display name from the map and the current user.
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
    /// Ячейка таблицы для отображения/редактирования параметров передатчика
    /// </summary>
    public class DmeV21TransmitCell : LimitGridCellWithTrace<TransmitterStat, CDMEv21TransmitterBound>
    {
        /// <summary>
        /// This device supplies the readings and configuration, and its DevicePath keys the map
        /// lookup in log messages.
        /// </summary>
        [NotNull]
        private readonly IDmeV2M1 _dme;

        /// <summary>
        /// Kit and param together select which statistic and configuration item the helper returns;
        /// the constructor checks both.
        /// </summary>
        private readonly DmeV21KitEnum _kit;
        private readonly DmeV21TransmitParam _param;

        [NotNull]
        private readonly IAuthService _authService;

        [NotNull]
        private readonly IMapService _map;

        /// <summary>
        /// The logger is named after this class, so every transmitter cell writes to the same
        /// logger.
        /// </summary>
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Builds a limit cell for one transmitter parameter of one kit. The base constructor
        /// reads dme.DevicePath before the null checks below run, so a null dme fails there with a
        /// NullReferenceException rather than ArgumentNullException.
        /// </summary>
        public DmeV21TransmitCell(
            [NotNull] IDmeV2M1 dme,
            DmeV21KitEnum kit ,DmeV21TransmitParam param, 
            [NotNull] IAuthService authService,
            [NotNull] IMapService map, 
            TormenoTracer tracer)
            : base(tracer, dme.DevicePath, authService)
        {
            if (dme == null) throw new ArgumentNullException("dme");
            if (authService == null) throw new ArgumentNullException("authService");
            if (map == null) throw new ArgumentNullException("map");
            // Rejects enum values outside the declared members, so casts such as
            // (DmeV21TransmitParam)99 fail here and not later inside the helper lookups.
            if (!Enum.IsDefined(typeof(DmeV21TransmitParam), param))
                throw new InvalidEnumArgumentException("param", (int) param, typeof (DmeV21TransmitParam));

            if (!Enum.IsDefined(typeof (DmeV21KitEnum), kit))
                throw new InvalidEnumArgumentException("kit", (int) kit, typeof (DmeV21KitEnum));

            _dme = dme;
            _kit = kit;
            _param = param;
            _authService = authService;
            _map = map;

            // The format depends only on param and the title only on kit, so all cells of one kit
            // share a DisplayName.
            FormatString = DmeV2M1Helper.GetFormatString(param);
            DisplayName = DmeV2M1Helper.GetDisplayName(kit);

        }
        #region Overrides of LimitGridCellWithTrace<TransmitterStat,CDMEv21TransmitterBound>

        /// <summary>
        /// Поведение при ошибке записи
        /// </summary>
        protected override void LogEditError(Exception ex)
        {
            // The null-conditional accesses keep an unknown device or a signed-out user from
            // throwing while the error is logged.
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
            // The base class's own success handling runs first; this entry adds the device, kit
            // and parameter details.
            base.LogEditSuccess(minChange, maxChange, avgChange, warnChange, controlChange);

            // Every one of the five values is listed, including unchanged ones; for example, a
            // lower limit moved from 10 to 12 logs "min:10=>12".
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
        protected override bool InternalSelectRtt(TransmitterStat data, out double min, out double max, out double avg)
        {
            // Readings are decimals on the device; they are widened to double for the grid,
            // which can lose precision beyond about 15 significant digits.
            var stat = DmeV2M1Helper.GetStatistic(data, _param);
            min = (double)stat.Min;
            max = (double)stat.Max;
            avg = (double)stat.Current;

            // A parameter the device reports as disabled hides its cell, and this is re-evaluated
            // on every reading.
            IsVisible = stat.IsEnabled;

            // Selection here never fails, so it always returns true.
            return true;
        }

        /// <summary>
        /// Специфическая логика выбора параметров конфигурации
        /// </summary>
        protected override void InternalSelectCfg(CDMEv21TransmitterBound data, out double max, out double min, out double avg, out double warn, out bool control)
        {
            var item = DmeV2M1Helper.GetConfiguration(data, _param);

            // Up maps to max and Down maps to min; the out order in this method is max, min, avg.
            max = (double)item.Up;
            min = (double)item.Down;
            avg = (double)item.Mid;
            // The warning percent is widened to double here, while the commit path takes it as an
            // int.
            warn = item.WarningPercent;
            control = item.AlarmEnable == CDMEv21AlarmEnabledEnum.Enabled;
        }

        /// <summary>
        /// Записать данные в устройство 
        /// </summary>
        protected override async System.Threading.Tasks.Task<CDMEv21TransmitterBound> InternalCommitChanges(double? min, double? max, double? avg, int warn, bool control)
        {
            // A fresh read means the other parameters in the block are written back with the
            // values the device holds now.
            var cfg = await DmeV2M1Helper.GetTransmitConfiguration(_dme, _kit);
            var item = DmeV2M1Helper.GetConfiguration(cfg, _param);

            // The alarm flag and the warning percent are always overwritten, but each limit
            // changes only when a value is given.
            item.AlarmEnable = control
                ? CDMEv21AlarmEnabledEnum.Enabled
                : CDMEv21AlarmEnabledEnum.Disabled;

            // A null min keeps the device's lower limit; a double that is NaN, infinite or outside
            // decimal range throws OverflowException on the cast.
            if (min.HasValue)
                item.Down = (decimal)min.Value;

            if (max.HasValue)
                item.Up = (decimal)max.Value;

            if (avg.HasValue)
                item.Mid = (decimal)avg.Value;
            item.WarningPercent = warn;

            // The write comes before Apply so that the applied configuration includes this edit;
            // an exception from either await leaves this method.
            await DmeV2M1Helper.SetTransmitConfiguration(_dme, _kit, cfg);
            await _dme.Cfg.Apply();

            // This returns the configuration as written, with the local edits included.
            return cfg;
        }

        /// <summary>
        /// Ручной вызов синхронизации RTT
        /// </summary>
        protected override async System.Threading.Tasks.Task<double> InternalManualGetRttValue()
        {
            // This reads the kit's transmitter statistics on demand and returns only Current, not
            // min or max.
            var value = await DmeV2M1Helper.GetTransmitRtt(_dme, _kit);

            return (double)DmeV2M1Helper.GetStatistic(value, _param).Current;
        }
        #endregion
    }
}
