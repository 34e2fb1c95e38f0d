/*
 * A tri-state checkbox cell that switches alarm enabling for all limit parameters of one localizer
 * channel at once. The tooltip gives the state: unknown while the cell is disabled, all on or all
 * off for true or false, and otherwise a list of the parameters whose alarms are enabled in the
 * sampled configuration. Committing a definite value reads the channel configuration, sets
 * AlarmEnable on every LocControlChannelLimitParam, writes the configuration back and applies it.
 * Success and failure are logged with device path, device name, channel and user; a failure also
 * shows an error dialog.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgLocV2;
using Net.Services.Drivers.MonDevILSv3;
using Newtonsoft.Json;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.View;
using ElbeBex.Core;
using CommonKit;
using Caliburn.Micro;
using ElbeBex.RcuV2;

namespace ElbeBex.RcuV2
{
    public class LocControlControlCell : CheckBoxGridCell<SSimpleStats, MonDevILSv3SChannelConfigurationBasicSingle>
    {
        private readonly ILocalizerV2 _localizer;
        private readonly EAdditionalyAntEnum _channel;
        private readonly IAuthService _authService;
        private readonly Net.Services.IMapService _map;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public LocControlControlCell([NotNull] ILocalizerV2 localizer, EAdditionalyAntEnum channel, [NotNull] IAuthService authService, [NotNull] Net.Services.IMapService map)
        {
            if (localizer == null) throw new ArgumentNullException(nameof(localizer));
            if (authService == null) throw new ArgumentNullException(nameof(authService));
            if (map == null) throw new ArgumentNullException(nameof(map));
            if (!Enum.IsDefined(typeof (EAdditionalyAntEnum), channel))
                throw new InvalidEnumArgumentException(nameof (channel), (int) channel, typeof (EAdditionalyAntEnum));

            _localizer = localizer;
            _channel = channel;
            _authService = authService;
            _map = map;
        }

        protected override string InternalGetTooltip(Sample<MonDevILSv3SChannelConfigurationBasicSingle> data)
        {
            // The order of checks matters: a disabled cell reports unknown before Value is looked
            // at.
            if (!IsEnabled)
            {
                return RS.CheckBoxGridCell_ControlUnknown;
            }
            if (Value == true)
            {
                return RS.CheckBoxGridCell_ControlEnableAll;
            }
            if (Value == false)
            {
                return RS.CheckBoxGridCell_ControlDisableAll;
            }
            // Reached only for a null (mixed) value. For example, if just the first and third
            // parameters have AlarmEnable set to Enabled, their display names are joined with ", "
            // into the format string.
            var parts = ((LocControlChannelLimitParam[]) Enum.GetValues(typeof(LocControlChannelLimitParam))).Where(c => data.Value.GetConfiguration(c).AlarmEnable == MonDevILSv3AlarmEnabledEnum.Enabled);
            return string.Format(RS.CheckBoxGridCell_ControlsParts, string.Join(", ", parts.Select(c => c.GetDisplayName())));
        }

        protected override void InternalLogErrorCommitChanges(bool? value, Exception exception)
        {            
            // The device name and user name become null in the message when the map has no device
            // for the path or no user is logged in.
            _logger.Error(exception, "Error to edit complex {0}({1}) configuration '{2}' by {3}", _localizer.DevicePath, _map.GetDevice(_localizer.DevicePath)?.DisplayName, _channel, _authService.CurrentUser?.UserName);
            // The window manager is resolved from Caliburn.Micro's IoC container when the error
            // occurs.
            IoC.Get<IWindowManager>().ShowError(RS.ControlStateCellViewModel_CommitChanges_ErrorCaption, string.Format(RS.ControlStateCellViewModel_CommitChanges_Error, _channel.GetDisplayName()), exception);
        }

        protected override void InternalLogSuccessCommitChanges(bool? value)
        {
            // The new value is serialized as JSON, so it is logged as true, false or null.
            _logger.Info("User '{0}' edit complex {1}({2}) configuration '{3}'  New value: {4} ", _authService.CurrentUser?.UserName, _localizer.DevicePath, _map.GetDevice(_localizer.DevicePath)?.DisplayName, _channel, JsonConvert.SerializeObject(value));
        }

        protected override async Task InternalCommitChanges(bool? value)
        {
            // A null (indeterminate) value commits nothing: no configuration is read, written or
            // applied.
            if (!value.HasValue) return;
            var newValue = value.Value ? MonDevILSv3AlarmEnabledEnum.Enabled : MonDevILSv3AlarmEnabledEnum.Disabled;
            // This is a read-modify-write of the whole channel configuration, so every limit
            // parameter's AlarmEnable ends up with the same value.
            var data = await _localizer.GetConfiguration(_channel).ConfigureAwait(false);
            ((LocControlChannelLimitParam[]) Enum.GetValues(typeof (LocControlChannelLimitParam))).ForEach(c => data.GetConfiguration(c).AlarmEnable = newValue);
            await _localizer.SetConfiguration(_channel, data).ConfigureAwait(false);
            // Apply runs right after the write, so this cell's change takes effect on its own and
            // does not wait for the grid's ApplySettings.
            await _localizer.Cfg.Apply();
        }
    }
}
