/*
 * Edits the alarm limits of one monitor parameter on one EAdditionalyAntEnum channel of a
 * localizer. The base limit cell gets statistics through InternalSelectRtt or
 * InternalManualGetRttValue and stored limits through InternalSelectCfg. It saves an edit through
 * InternalCommitChanges, which reads the whole channel configuration, changes the entry for
 * _param, writes it back and applies it. The two log overrides record each outcome with the device
 * path, its map display name, the channel, the parameter and the current user name.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using CommonKit;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.MonDevILSv3;
using Net.Services.Drivers.CfgLocV2;
using Net.Services.Trace;
using Newtonsoft.Json;
using NLog;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Grid cell for the alarm limits of one monitor parameter on one channel; every edit is
    /// applied to the device and logged with the user's name.
    /// </summary>
    public class LocControlLimitCell : LimitGridCellWithTrace<SSimpleStats, MonDevILSv3SChannelConfigurationBasicSingle>
    {
        /// <summary>
        /// These fields fix which device, channel and parameter this cell reads and writes; they
        /// are set once in the constructor and never change.
        /// </summary>
        private readonly ILocalizerV2 _localizer;
        private readonly EAdditionalyAntEnum _channel;
        private readonly LocControlChannelLimitParam _param;
        private readonly IAuthService _authService;
        private readonly IMapService _map;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public LocControlLimitCell(
            [NotNull] ILocalizerV2 localizer,
            EAdditionalyAntEnum channel,
            LocControlChannelLimitParam param,
            [NotNull] IAuthService authService,
            [NotNull] IMapService map,
            TormenoTracer tracer)
            : base(tracer, localizer.DevicePath, authService)
        {
            if (localizer == null)
            {
                throw new ArgumentNullException("localizer");
            }

            if (authService == null)
            {
                throw new ArgumentNullException("authService");
            }

            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            // Values cast from integers outside the enum are rejected here, because the parameter
            // and channel are later used to pick the statistic and configuration entry.
            if (!Enum.IsDefined(typeof(LocControlChannelLimitParam), param))
            {
                throw new InvalidEnumArgumentException("param", (int)param, typeof(LocControlChannelLimitParam));
            }

            if (!Enum.IsDefined(typeof(EAdditionalyAntEnum), channel))
            {
                throw new InvalidEnumArgumentException("channel", (int)channel, typeof(EAdditionalyAntEnum));
            }

            // The label is the parameter's display name followed by the channel's, separated by a
            // comma.
            DisplayName = param.GetDisplayName() + ", " + channel.GetDisplayName();

            // The number format comes from the parameter, so each parameter keeps its own display
            // format.
            FormatString = param.GetFormatString();

            _localizer = localizer;
            _channel = channel;
            _param = param;
            _authService = authService;
            _map = map;
        }

        #region IGridCellWithTrace methods

        protected override void LogEditError(Exception ex)
        {
            // The user name and map display name are read with ?., so a missing user or an unknown
            // device path logs no name rather than throwing inside the error handler.
            _logger.Error(ex, "Error to edit complex {0}({1}) configuration '{2}' '{3}' by {4}",
                this._localizer.DevicePath,  _map.GetDevice(_localizer.DevicePath)?.DisplayName, _channel, _param, _authService.CurrentUser?.UserName);
        }

        protected override void LogEditSuccess(Change<double?> minChange, Change<double?> maxChange, Change<double?> avgChange, Change<double> warnChange, Change<bool> controlChange)
        {
            // Base logging runs first, then one text entry lists every old and new value on its
            // own line; for example, a max changed from 4.5 to 5 gives "max:4.5=>5".
            base.LogEditSuccess(minChange, maxChange, avgChange, warnChange, controlChange);

            _logger.Info(string.Format("User '{0}' edit complex {1}({2}) configuration '{3}' '{4}': \n",
                _authService.CurrentUser?.UserName,
                this._localizer.DevicePath,  _map.GetDevice(_localizer.DevicePath)?.DisplayName, _channel, _param) +
                string.Format("min:{0}=>{1}\n", minChange.OldValue, minChange.NewValue) +
                string.Format("max:{0}=>{1}\n", maxChange.OldValue, maxChange.NewValue) +
                string.Format("avg:{0}=>{1}\n", avgChange.OldValue, avgChange.NewValue) +
                string.Format("warn:{0}=>{1}\n", warnChange.OldValue, warnChange.NewValue) +
                string.Format("control:{0}=>{1}\n", controlChange.OldValue, controlChange.NewValue));
        }
        #endregion

        protected override bool InternalSelectRtt(SSimpleStats data, out double min, out double max, out double avg)
        {
            // The min, max and average of this parameter's statistic are copied out; the method
            // always returns true.
            var stat = data.GetStatistic(_param);
            min = stat.Min;
            max = stat.Max;
            avg = stat.Avg;
            return true;
        }

        protected override void InternalSelectCfg(MonDevILSv3SChannelConfigurationBasicSingle data, out double max, out double min, out double avg, out double warn,
            out bool control)
        {
            // The stored entry is mapped to the base names: Up to max, Down to min, Mid to avg.
            // Note that max comes before min in this signature.
            var conguration = data.GetConfiguration(_param);
            max = conguration.Up;
            min = conguration.Down;
            avg = conguration.Mid;
            warn = conguration.WarningPercent;
            // Control is true only for Enabled; any other AlarmEnable value reads as off.
            control = conguration.AlarmEnable == MonDevILSv3AlarmEnabledEnum.Enabled;
        }

        protected override async Task<MonDevILSv3SChannelConfigurationBasicSingle> InternalCommitChanges(double? min, double? max, double? avg, int warn, bool control)
        {
            // The whole channel configuration is read again, so the entries of the other
            // parameters go back to the device unchanged along with this one.
            var value = await _localizer.GetConfiguration(_channel);
            var getConfiguration = value.GetConfiguration(_param);
            // The alarm enable is always written, even when only a limit was edited.
            getConfiguration.AlarmEnable = control ? MonDevILSv3AlarmEnabledEnum.Enabled : MonDevILSv3AlarmEnabledEnum.Disabled;

            // A null limit keeps the stored value. For example, min null and max 5.0 change only
            // Up to 5.0, and Down stays as it was.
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
            // Apply runs only after the write completes. If either call throws, the exception
            // leaves this method and nothing is returned.
            await _localizer.SetConfiguration(_channel, value);
            await _localizer.Cfg.Apply();

            return value;
        }

        protected override async Task<double> InternalManualGetRttValue()
        {
            // With no active monitor the call fails with the localized offline message instead of
            // dereferencing null.
            if (_localizer.MonDev.Active == null)
                throw new InvalidOperationException(RS.GlideFreqLimitCell_InternalManualGetRttValue_Offline);
            // A manual reading asks the active monitor for fresh wide statistics of this channel
            // and keeps only the parameter's average.
            var stat = await _localizer.MonDev.Active.GetExternalChannelStatWide(_channel);
            return stat.GetStatistic(_param).Avg;
        }
    }
}
