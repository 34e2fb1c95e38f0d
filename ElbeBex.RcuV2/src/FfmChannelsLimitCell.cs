/*
 * Shows one field-monitor parameter on one channel in the limits grid. The readings come from
 * SBasicStats and the limits from the channel's SChannelConfigurationBasicSingle, with the item
 * for _param chosen through FfmBeaconHelper. A commit re-reads the channel's configuration and
 * changes that parameter's item. It then writes the whole channel configuration back. Edits are
 * logged with the device path, its map display name, the channel, the parameter and the user.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using CommonKit;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.FFMRev2;
using Net.Services.Trace;
using Newtonsoft.Json;
using NLog;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Grid cell for the alarm limits of one field monitor parameter on one channel; every edit is
    /// applied to the device and logged with the user's name.
    /// </summary>
    public class FfmChannelsLimitCell : LimitGridCellWithTrace<SBasicStats, SChannelConfigurationBasicSingle>
    {
        /// <summary>
        /// This beacon supplies statistics and configuration, and its DevicePath keys the map
        /// lookup in log messages.
        /// </summary>
        private readonly IFfmBeacon _ffm;
        private readonly EChannelEnum _channel;
        private readonly FfmChannelsParamEnum _param;
        private readonly IAuthService _authService;
        private readonly IMapService _map;
        /// <summary>
        /// The logger is named after this class and shared by every channel cell.
        /// </summary>
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public FfmChannelsLimitCell(
            [NotNull] IFfmBeacon ffm,
            EChannelEnum channel,
            FfmChannelsParamEnum param,
            [NotNull] IAuthService authService,
            [NotNull] IMapService map,
            TormenoTracer tracer)
            : base(tracer, ffm.DevicePath, authService)
        {
            if (ffm == null)
            {
                throw new ArgumentNullException("ffm");
            }

            if (authService == null)
            {
                throw new ArgumentNullException("authService");
            }

            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            // Casts to undeclared enum values are rejected here, before any helper lookup uses
            // them.
            if (!Enum.IsDefined(typeof(FfmChannelsParamEnum), param))
            {
                throw new InvalidEnumArgumentException("param", (int)param, typeof(FfmChannelsParamEnum));
            }

            if (!Enum.IsDefined(typeof(EChannelEnum), channel))
            {
                throw new InvalidEnumArgumentException("channel", (int)channel, typeof(EChannelEnum));
            }

            // The title puts the parameter first, then a comma and a space, then the channel name.
            DisplayName = FfmBeaconHelper.GetDisplayName(param) + ", " + FfmBeaconHelper.GetDisplayName(channel);

            // The number format comes from the parameter alone.
            FormatString = param.GetFormatString();

            _ffm = ffm;
            _channel = channel;
            _param = param;
            _authService = authService;
            _map = map;
        }

        #region IGridCellWithTrace methods

        protected override void LogEditError(Exception ex)
        {
            // The null-conditional accesses keep an unknown device or a missing user from throwing
            // while the error is logged.
            _logger.Error(ex, "Error to edit complex {0}({1}) configuration '{2}' '{3}' by {4}",
                this._ffm.DevicePath,  _map.GetDevice(_ffm.DevicePath)?.DisplayName, _channel, _param, _authService.CurrentUser?.UserName);
        }

        protected override void LogEditSuccess(Change<double?> minChange, Change<double?> maxChange, Change<double?> avgChange, Change<double> warnChange, Change<bool> controlChange)
        {
            // The base handling runs first, then one entry lists old and new values for all five
            // settings.
            base.LogEditSuccess(minChange, maxChange, avgChange, warnChange, controlChange);

            _logger.Info(string.Format("User '{0}' edit complex {1}({2}) configuration '{3}' '{4}': \n",
                _authService.CurrentUser?.UserName,
                this._ffm.DevicePath,  _map.GetDevice(_ffm.DevicePath)?.DisplayName, _channel, _param) +
                string.Format("min:{0}=>{1}\n", minChange.OldValue, minChange.NewValue) +
                string.Format("max:{0}=>{1}\n", maxChange.OldValue, maxChange.NewValue) +
                string.Format("avg:{0}=>{1}\n", avgChange.OldValue, avgChange.NewValue) +
                string.Format("warn:{0}=>{1}\n", warnChange.OldValue, warnChange.NewValue) +
                string.Format("control:{0}=>{1}\n", controlChange.OldValue, controlChange.NewValue));
        }
        #endregion

        protected override bool InternalSelectRtt(SBasicStats data, out double min, out double max, out double avg)
        {
            // The statistic is already a double and is used without conversion; visibility is not
            // changed by readings here.
            var stat = data.GetStatistic(_param);
            min = stat.Min;
            max = stat.Max;
            avg = stat.Avg;
            // Selection never fails, so it always returns true.
            return true;
        }

        /// <summary>
        /// The out order here is max, min, avg, with Up filling max and Down filling min.
        /// </summary>
        protected override void InternalSelectCfg(SChannelConfigurationBasicSingle data, out double max, out double min, out double avg, out double warn,
            out bool control)
        {
            var conguration = FfmBeaconHelper.GetConfiguration(data, _param);
            max = conguration.Up;
            min = conguration.Down;
            avg = conguration.Mid;
            warn = conguration.WarningPercent;
            // Control is true only when the alarm is set to Enabled.
            control = conguration.AlarmEnable == AlarmEnabledEnum.Enabled;
        }

        protected override async Task<SChannelConfigurationBasicSingle> InternalCommitChanges(double? min, double? max, double? avg, int warn, bool control)
        {
            // The whole channel configuration is re-read so that the other parameters are written
            // back with their current device values.
            var value = await FfmBeaconHelper.GetConfiguration(_ffm, _channel);
            var getConfiguration = FfmBeaconHelper.GetConfiguration(value, _param);
            // The alarm flag and the warning percent are always set, whatever limits are given.
            getConfiguration.AlarmEnable = control ? AlarmEnabledEnum.Enabled : AlarmEnabledEnum.Disabled;

            // A null value leaves that limit as the device reported it.
            if (min.HasValue)
            {
                getConfiguration.Down = min.Value;
            }
            if (max.HasValue)
            {
                getConfiguration.Up = max.Value;
            }

            if (avg.HasValue)
            {
                getConfiguration.Mid = avg.Value;
            }

            getConfiguration.WarningPercent = warn;
            // The whole channel configuration goes back in one write; an exception from it leaves
            // this method.
            await FfmBeaconHelper.SetConfiguration(_ffm, _channel, value);
            
            // This returns the configuration as written, with the edits included.
            return value;
        }

        protected override async Task<double> InternalManualGetRttValue()
        {
            var stat = await FfmBeaconHelper.GetStatistic(_ffm, _channel);
            // This reads fresh channel statistics and returns only this parameter's Avg.
            return stat.GetStatistic(_param).Avg;
        }
    }
}
