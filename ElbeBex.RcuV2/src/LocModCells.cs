/*
 * Provides two grid cells for one localizer modulator unit, chosen by LocModDeviceEnum.
 * LocModControlCell is a checkbox that turns the alarm of every LocModParamEnum parameter on or
 * off at once. LocModLimitCell edits the up, down and mid limits, the warning percent and the
 * alarm of a single parameter. Both commit by reading the unit's whole LocModRev4SBasicLimits from
 * the localizer, changing entries, writing it back with SetConfiguration and then calling
 * Cfg.Apply. Outcomes are logged with the device path, map name, unit and user name; the checkbox
 * also shows an error window on failure.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgLocV2;
using Net.Services.Drivers.LocModRev4;
using Net.Services.Trace;
using Newtonsoft.Json;
using NLog;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Alarm control of all limits of one localizer modulator unit.
    /// </summary>
    public class LocModControlCell : CheckBoxGridCell<SBasicStats, LocModRev4SBasicLimits>
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The localizer, unit and services are kept for commits and log text; all are fixed at
        /// construction.
        /// </summary>
        private readonly ILocalizerV2 _loc;
        private readonly LocModDeviceEnum _device;
        private readonly IAuthService _authService;
        private readonly IMapService _map;

        public LocModControlCell([NotNull] ILocalizerV2 loc, LocModDeviceEnum device, [NotNull] IAuthService authService, [NotNull] IMapService map)
        {
            if (loc == null) throw new ArgumentNullException(nameof(loc));
            if (authService == null) throw new ArgumentNullException(nameof(authService));
            if (map == null) throw new ArgumentNullException(nameof(map));
            // An undefined unit value is rejected, since it selects which configuration
            // GetConfiguration returns.
            if (!Enum.IsDefined(typeof(LocModDeviceEnum), device)) throw new InvalidEnumArgumentException(nameof(device), (int)device, typeof(LocModDeviceEnum));

            _loc = loc;
            _device = device;
            _authService = authService;
            _map = map;
        }

        protected override string InternalGetTooltip(Sample<LocModRev4SBasicLimits> data)
        {
            // The cases are checked in order: a disabled cell gives the unknown text, true means
            // all alarms are enabled, and false means all are disabled.
            if (!IsEnabled)
                return RS.CheckBoxGridCell_ControlUnknown;
            if (Value == true)
                return RS.CheckBoxGridCell_ControlEnableAll;
            if (Value == false)
                return RS.CheckBoxGridCell_ControlDisableAll;
            // What remains is a null Value. The tooltip then names the parameters whose alarm is
            // enabled in the sample; for example, two enabled parameters A and B give "A, B"
            // inside the ControlsParts text.
            var parts = Enum.GetValues(typeof(LocModParamEnum))
                .Cast<LocModParamEnum>()
                .Where(c => data.Value.GetConfiguration(c).AlarmEnable == LocModRev4AlarmEnabledEnum.Enabled);
            return string.Format(RS.CheckBoxGridCell_ControlsParts, string.Join(", ", parts.Select(c => c.GetDisplayName())));
        }

        protected override void InternalLogErrorCommitChanges(bool? value, Exception exception)
        {
            _logger.Error(exception, "Error to edit complex {0}({1}) configuration '{2}' by {3}", _loc.DevicePath, _map.GetDevice(_loc.DevicePath)?.DisplayName, _device, _authService?.CurrentUser?.UserName);
            // Besides logging, the failure is shown to the user in a window from the IoC window
            // manager, naming the unit by its display name.
            IoC.Get<IWindowManager>().ShowError(RS.ControlStateCellViewModel_CommitChanges_ErrorCaption, string.Format(RS.LocModControlCell_InternalLogErrorCommitChanges_Error, _device.GetDisplayName()), exception);
        }

        protected override void InternalLogSuccessCommitChanges(bool? value)
        {
            // The new value is written as JSON, so it appears as true, false or null.
            _logger.Info("User '{0}' edit complex {1}({2}) configuration '{3}'  New value: {4} ", _authService?.CurrentUser?.UserName, _loc.DevicePath, _map.GetDevice(_loc.DevicePath)?.DisplayName, _device, JsonConvert.SerializeObject(value));
        }

        protected override async Task InternalCommitChanges(bool? value)
        {
            // A null value changes nothing and writes nothing to the device.
            if (value == null)
                return;
            var newValue = value.Value ? LocModRev4AlarmEnabledEnum.Enabled : LocModRev4AlarmEnabledEnum.Disabled;
            // ConfigureAwait(false) lets the following steps run off the calling context, so code
            // after these awaits must not touch UI state.
            var data = await _loc.GetConfiguration(_device).ConfigureAwait(false);
            // Every LocModParamEnum parameter gets the same alarm state, so one click overrides
            // per-parameter settings made through LocModLimitCell.
            Enum.GetValues(typeof(LocModParamEnum)).Cast<LocModParamEnum>().ForEach(c => data.GetConfiguration(c).AlarmEnable = newValue);
            await _loc.SetConfiguration(_device, data).ConfigureAwait(false);
            // Apply runs only after the whole configuration has been written back.
            await _loc.Cfg.Apply();
        }
    }

    /// <summary>
    /// Alarm limits of one parameter of a localizer modulator unit; every edit is applied to the
    /// device and logged with the user's name.
    /// </summary>
    public class LocModLimitCell : LimitGridCellWithTrace<SBasicStats, LocModRev4SBasicLimits>
    {
        private readonly ILocalizerV2 _loc;
        private readonly LocModDeviceEnum _device;
        private readonly LocModParamEnum _param;
        private readonly IAuthService _authService;
        private readonly IMapService _map;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public LocModLimitCell([NotNull] ILocalizerV2 loc, LocModDeviceEnum device, LocModParamEnum param, [NotNull] IAuthService authService, [NotNull] IMapService map, TormenoTracer tracer)
            : base(tracer, loc.DevicePath, authService)
        {
            if (authService == null) throw new ArgumentNullException(nameof(authService));
            if (map == null) throw new ArgumentNullException(nameof(map));
            if (!Enum.IsDefined(typeof(LocModParamEnum), param)) throw new InvalidEnumArgumentException(nameof(param), (int)param, typeof(LocModParamEnum));
            if (!Enum.IsDefined(typeof(LocModDeviceEnum), device)) throw new InvalidEnumArgumentException(nameof(device), (int)device, typeof(LocModDeviceEnum));

            // The label is the unit's display name followed by the parameter's.
            DisplayName = device.GetDisplayName() + ", " + param.GetDisplayName();
            FormatString = param.GetFormatString();
            _loc = loc;
            _device = device;
            _param = param;
            _authService = authService;
            _map = map;
        }

        protected override void LogEditError(Exception ex)
        {
            _logger.Error(ex, "Error to edit complex {0}({1}) configuration '{2}' '{3}' by {4}",
                _loc.DevicePath, _map.GetDevice(_loc.DevicePath)?.DisplayName, _device, _param, _authService.CurrentUser?.UserName);
        }

        protected override void LogEditSuccess(Change<double?> minChange, Change<double?> maxChange, Change<double?> avgChange, Change<double> warnChange, Change<bool> controlChange)
        {
            base.LogEditSuccess(minChange, maxChange, avgChange, warnChange, controlChange);
            // Base logging runs first, then one text entry lists old and new min, max, avg, warn
            // and control, one per line, such as "warn:10=>15".
            _logger.Info(string.Format("User '{0}' edit complex {1}({2}) configuration '{3}' '{4}': \n",
                _authService.CurrentUser?.UserName, _loc.DevicePath, _map.GetDevice(_loc.DevicePath)?.DisplayName, _device, _param) +
                string.Format("min:{0}=>{1}\n", minChange.OldValue, minChange.NewValue) +
                string.Format("max:{0}=>{1}\n", maxChange.OldValue, maxChange.NewValue) +
                string.Format("avg:{0}=>{1}\n", avgChange.OldValue, avgChange.NewValue) +
                string.Format("warn:{0}=>{1}\n", warnChange.OldValue, warnChange.NewValue) +
                string.Format("control:{0}=>{1}\n", controlChange.OldValue, controlChange.NewValue));
        }

        protected override bool InternalSelectRtt(SBasicStats data, out double min, out double max, out double avg)
        {
            // The min, max and average come from this parameter's statistic; the method always
            // returns true.
            var stat = data.GetStatistic(_param);
            min = stat.Min;
            max = stat.Max;
            avg = stat.Avg;
            return true;
        }

        protected override void InternalSelectCfg(LocModRev4SBasicLimits data, out double max, out double min, out double avg, out double warn, out bool control)
        {
            // Up maps to max, Down to min and Mid to avg, and the alarm reads as on only when it
            // is Enabled.
            var cfg = data.GetConfiguration(_param);
            max = cfg.Up;
            min = cfg.Down;
            avg = cfg.Mid;
            warn = cfg.WarningPercent;
            control = cfg.AlarmEnable == LocModRev4AlarmEnabledEnum.Enabled;
        }

        protected override async Task<LocModRev4SBasicLimits> InternalCommitChanges(double? min, double? max, double? avg, int warn, bool control)
        {
            // The unit's full limit set is read so that the other parameters are written back
            // unchanged.
            var value = await _loc.GetConfiguration(_device);
            var cfg = value.GetConfiguration(_param);
            // The alarm state is always written, whatever else changed.
            cfg.AlarmEnable = control ? LocModRev4AlarmEnabledEnum.Enabled : LocModRev4AlarmEnabledEnum.Disabled;
            // A null limit keeps its stored value. For example, avg 2.0 with min and max null
            // changes only Mid.
            if (min.HasValue)
                cfg.Down = min.Value;
            if (max.HasValue)
                cfg.Up = max.Value;
            if (avg.HasValue)
                cfg.Mid = avg.Value;
            cfg.WarningPercent = warn;
            // Apply runs only after the write completes. If either call throws, the exception
            // propagates and no value is returned.
            await _loc.SetConfiguration(_device, value);
            await _loc.Cfg.Apply();
            return value;
        }

        protected override async Task<double> InternalManualGetRttValue()
        {
            // A manual reading asks the localizer for the unit's statistics directly, with no
            // offline check, and returns the parameter's average.
            var stat = await _loc.GetStatistic(_device);
            return stat.GetStatistic(_param).Avg;
        }
    }
}
