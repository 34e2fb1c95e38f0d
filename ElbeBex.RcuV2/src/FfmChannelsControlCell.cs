/*
 * Provides the checkbox cell that turns alarm enabling on or off for every parameter of one FFM
 * beacon channel at once. Its tooltip describes the enabled parameters from the configuration
 * sample. A commit reads the channel configuration, sets AlarmEnable on each FfmChannelsParamEnum
 * entry and writes the configuration back. No Apply call follows the write.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.FFMRev2;
using NLog;
using CommonKit;
using Newtonsoft.Json;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.View;
using Caliburn.Micro;


namespace ElbeBex.RcuV2
{
    public class FfmChannelsControlCell : CheckBoxGridCell<SBasicStats, SChannelConfigurationBasicSingle>
    {
        private readonly IFfmBeacon _ffm;
        private readonly EChannelEnum _channel;
        private readonly IAuthService _authService;
        private readonly IMapService _map;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public FfmChannelsControlCell([NotNull] IFfmBeacon ffm, EChannelEnum channel, [NotNull] IAuthService authService, [NotNull] IMapService map)
        {
            // The three services are required, and the channel is stored as given.
            if (ffm == null) throw new ArgumentNullException(nameof(ffm));
            if (authService == null) throw new ArgumentNullException(nameof(authService));
            if (map == null) throw new ArgumentNullException(nameof(map));

            _ffm = ffm;
            _channel = channel;
            _authService = authService;
            _map = map;
        }

        /// <summary>
        /// The checks run in order. A disabled cell gives unknown, and true or false gives all
        /// enabled or all disabled. A null (mixed) Value lists the parameters whose AlarmEnable is
        /// On.
        /// </summary>
        protected override string InternalGetTooltip(Sample<SChannelConfigurationBasicSingle> data)
        {
            if (!IsEnabled)
                return RS.CheckBoxGridCell_ControlUnknown;
            if (Value == true)
                return RS.CheckBoxGridCell_ControlEnableAll;
            if (Value == false)
                return RS.CheckBoxGridCell_ControlDisableAll;

            // For example, with one parameter On and the rest Off, the tooltip names only that one
            // parameter.
            var enabledParts = Enum.GetValues(typeof (FfmChannelsParamEnum))
                .Cast<FfmChannelsParamEnum>()
                .Where(c => FfmBeaconHelper.GetConfiguration(data.Value, c).AlarmEnable == AlarmEnabledEnum.On);
            return string.Format(RS.CheckBoxGridCell_ControlsParts,
                string.Join(", ", enabledParts.Select(c => FfmBeaconHelper.GetDisplayName(c))));
        }

        protected override void InternalLogErrorCommitChanges(bool? value, Exception exception)
        {
            _logger.Error(exception, "Error to edit complex {0}({1}) configuration '{2}' by {3}",
                _ffm.DevicePath, _map.GetDevice(_ffm.DevicePath)?.DisplayName, _channel, _authService.CurrentUser?.UserName);
            IoC.Get<IWindowManager>().ShowError(RS.ControlStateCellViewModel_CommitChanges_ErrorCaption,
                string.Format(RS.FfmChannelsControlCell_InternalLogErrorCommitChanges_Message, FfmBeaconHelper.GetDisplayName(_channel)),
                exception);
        }

        protected override void InternalLogSuccessCommitChanges(bool? value)
        {
            // The value is serialized as JSON, so the log shows true, false or null.
            _logger.Info("User '{0}' edit complex {1}({2}) configuration '{3}'  New value: {4} ",
                _authService.CurrentUser?.UserName, _ffm.DevicePath, _map.GetDevice(_ffm.DevicePath)?.DisplayName, _channel, JsonConvert.SerializeObject(value));
        }

        protected override async Task InternalCommitChanges(bool? value)
        {
            // Null means there is no uniform target, so the commit does nothing.
            if (value == null)
                return;
            var newValue = value.Value
                ? AlarmEnabledEnum.On
                : AlarmEnabledEnum.Off;
            // The current channel configuration is fetched first, so every setting except
            // AlarmEnable is written back as read from the beacon.
            var data = await FfmBeaconHelper.GetConfiguration(_ffm, _channel).ConfigureAwait(false);
            Enum.GetValues(typeof (FfmChannelsParamEnum)).Cast<FfmChannelsParamEnum>().ForEach(c => 
                FfmBeaconHelper.GetConfiguration(data, c).AlarmEnable = newValue);

            // This write is the final step of the commit.
            await FfmBeaconHelper.SetConfiguration(_ffm, _channel, data).ConfigureAwait(false); 
        }
    }
}
