/*
 * Three-state checkbox cell that turns alarm enabling on or off for every limit parameter of one
 * transmit channel at once. Its tooltip reports whether all or none of the alarms are on. For the
 * mixed state it lists the parameters whose alarms are enabled. A commit reads the channel
 * configuration, sets every parameter's AlarmEnable to one value, writes the configuration back
 * and applies it. The success and failure hooks log the device path, the device's map display
 * name, the channel and the current user, and a failure also shows an error dialog.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgLocV2;
using Net.Services.Drivers.MonDevILSv3;
using NLog;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    public class LocTransmitControlCell : CheckBoxGridCell<SNarrPlusWideFullStat, MonDevILSv3SChannelConfigurationFullNarrAndWideLoc>
    {
        private readonly ILocalizerV2 _localizer;
        private readonly ChannelNumberEnum _channel;        
        private readonly IAuthService _authService;
        private readonly Net.Services.IMapService _map;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();        


        public LocTransmitControlCell([NotNull] ILocalizerV2 localizer, ChannelNumberEnum channel, [NotNull] IAuthService authService, [NotNull] Net.Services.IMapService map)
        {
            if (localizer == null)
                throw new ArgumentNullException(nameof(localizer));
            if (authService == null)
                throw new ArgumentNullException(nameof(authService));
            if (map == null)
                throw new ArgumentNullException(nameof(map));
            // Rejects casts to numbers that name no declared channel, so configuration lookups and
            // display names get a defined value.
            if (!Enum.IsDefined(typeof(ChannelNumberEnum), channel))
                throw new InvalidEnumArgumentException(nameof(channel), (int)channel, typeof(ChannelNumberEnum));

            _localizer = localizer;
            _channel = channel;            
            _authService = authService;
            _map = map;
        }

        protected override string InternalGetTooltip(Sample<MonDevILSv3SChannelConfigurationFullNarrAndWideLoc> data)
        {            
            // A disabled cell reports an unknown state before Value is consulted.
            if (!IsEnabled)            
                return RS.CheckBoxGridCell_ControlUnknown;                       

            if (Value == true)
                return RS.CheckBoxGridCell_ControlEnableAll;
            else if (Value == false)
                return RS.CheckBoxGridCell_ControlDisableAll;                        
            else
            {
                // A null Value is the mixed state. For example, if only two parameters have
                // AlarmEnable On, the tooltip lists just those two display names, joined by ", ".
                var enabledParams = Enum.GetValues(typeof(LocTransmitChannelLimitParam)).Cast<LocTransmitChannelLimitParam>().Where(c => data.Value.GetConfiguration(c).AlarmEnable == MonDevILSv3AlarmEnabledEnum.On);
                return string.Format(RS.CheckBoxGridCell_ControlsParts, string.Join(", ", enabledParams.Select(c => c.GetDisplayName())));
            }
        }
        
        protected override void InternalLogErrorCommitChanges(bool? value, Exception exception)
        {
            _logger.Error(exception, "Error to edit complex {0}({1}) configuration '{2}' by {3}",
                _localizer.DevicePath, _map.GetDevice(_localizer.DevicePath)?.DisplayName, _channel, _authService.CurrentUser?.UserName);

            WindowsManagerExtentions.ShowError(IoC.Get<IWindowManager>(),
                      RS.ControlStateCellViewModel_CommitChanges_ErrorCaption,
                      string.Format(RS.ControlStateCellViewModel_CommitChanges_Error, _channel.GetDisplayName()), exception);
        }
        
        protected override void InternalLogSuccessCommitChanges(bool? value)
        {
            _logger.Info("User '{0}' edit complex {1}({2}) configuration '{3}'  New value: {4} ", _authService.CurrentUser?.UserName, _localizer.DevicePath,
                _map.GetDevice(_localizer.DevicePath)?.DisplayName, _channel, value);
        }

        protected override async Task InternalCommitChanges(bool? value)
        {
            // An indeterminate value carries no single on or off choice, so nothing is written.
            if (value == null)
                return;

            var newValue = value.Value ? MonDevILSv3AlarmEnabledEnum.On : MonDevILSv3AlarmEnabledEnum.Off;

            // The whole channel configuration is read first so that only the AlarmEnable fields
            // change before the full object is written back.
            var data = await _localizer.GetConfiguration(_channel).ConfigureAwait(false);
            Enum.GetValues(typeof(LocTransmitChannelLimitParam))
                .Cast<LocTransmitChannelLimitParam>().ForEach(c => data.GetConfiguration(c).AlarmEnable = newValue);

            await _localizer.SetConfiguration(_channel, data).ConfigureAwait(false);
            // This cell always applies after writing. The gain cell applies only when asked to.
            await _localizer.Cfg.Apply();
        }
    }
}
