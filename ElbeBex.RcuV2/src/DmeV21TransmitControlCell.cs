/*
 * Provides the checkbox cell that turns alarm enabling on or off for every transmit parameter of
 * one DME kit at once. The tooltip reads the configuration sample to describe which parameters
 * have alarms enabled. A commit reads the kit's transmit configuration from the device, rewrites
 * each parameter's AlarmEnable, writes the configuration back and then calls Apply on the device
 * configuration. Commit results go through the logging hooks, and failures are also shown to the
 * user in an error dialog.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using NLog;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.CDMEv21;
using Net.Services.CfgDmeV21;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.View;


namespace ElbeBex.RcuV2
{
    public class DmeV21TransmitControlCell : CheckBoxGridCell<TransmitterStat, CDMEv21TransmitterBound>
    {
        private readonly IDmeV2M1 _dme;
        private readonly DmeV21KitEnum _channel;
        private readonly IAuthService _authService;
        private readonly IMapService _map;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public DmeV21TransmitControlCell([NotNull] IDmeV2M1 dme,
                                           DmeV21KitEnum channel, [NotNull] IAuthService authService, [NotNull] IMapService map)
        {
            // All three services are required. The channel must also be a defined DmeV21KitEnum
            // member, so an integer cast outside the enum fails here rather than at commit time.
            if (dme == null) throw new ArgumentNullException(nameof(dme));
            if (authService == null) throw new ArgumentNullException(nameof(authService));
            if (map == null) throw new ArgumentNullException(nameof(map));

            if (!Enum.IsDefined(typeof(DmeV21KitEnum), channel))
                throw new InvalidEnumArgumentException(nameof(channel), (int)channel, typeof(DmeV21KitEnum));

            _dme = dme;
            _channel = channel;
            _authService = authService;
            _map = map;
        }

        /// <summary>
        /// The checks run in order. A disabled cell reports an unknown state, and a true or false
        /// Value means every parameter is enabled or disabled. Only a null (mixed) Value falls
        /// through to naming the enabled parameters.
        /// </summary>
        protected override string InternalGetTooltip(Sample<CDMEv21TransmitterBound> data)
        {
            if (!IsEnabled)
                return RS.CheckBoxGridCell_ControlUnknown;
            if (Value == true)
                return RS.CheckBoxGridCell_ControlEnableAll;
            if (Value == false)
                return RS.CheckBoxGridCell_ControlDisableAll;

            // For example, if only two parameters have AlarmEnable set to alarmEnabledTrue in the
            // sample, the tooltip lists just those two display names joined by commas. With none
            // enabled, the list is empty.
            var enabledParts = Enum.GetValues(typeof (DmeV21TransmitParam))
                .Cast<DmeV21TransmitParam>()
                .Where(c => DmeV2M1Helper.GetConfiguration(data.Value, c).AlarmEnable == CDMEv21AlarmEnabledEnum.alarmEnabledTrue);
            return string.Format(RS.CheckBoxGridCell_ControlsParts,
                string.Join(", ", enabledParts.Select(c => DmeV2M1Helper.GetDisplayName(c))));
        }

        protected override void InternalLogErrorCommitChanges(bool? value, Exception exception)
        {
            _logger.Error(exception, "Error to edit complex {0}({1}) configuration '{2}' by {3}",
                _dme.DevicePath, _map.GetDevice(_dme.DevicePath)?.DisplayName, _channel, _authService.CurrentUser?.UserName);

            IoC.Get<IWindowManager>().ShowError(RS.ControlStateCellViewModel_CommitChanges_ErrorCaption,
                string.Format(RS.ControlStateCellViewModel_CommitChanges_Error, DmeV2M1Helper.GetDisplayName(_channel)),
                exception);
        }

        protected override void InternalLogSuccessCommitChanges(bool? value)
        {
            _logger.Info("User '{0}' edit complex {1}({2}) configuration '{3}'  New value: {4} ",
                _authService.CurrentUser?.UserName, _dme.DevicePath, _map.GetDevice(_dme.DevicePath)?.DisplayName, _channel, value);
        }

        protected override async Task InternalCommitChanges(bool? value)
        {
            // A null value carries no target state, so nothing is read or written.
            if (value == null)
                return;
            var newValue = value.Value
                ? CDMEv21AlarmEnabledEnum.alarmEnabledTrue
                : CDMEv21AlarmEnabledEnum.alarmEnabledFalse;
            // The whole configuration is fetched first, so only AlarmEnable changes and every
            // other setting is written back as it was read.
            var data = await DmeV2M1Helper.GetTransmitConfiguration(_dme, _channel).ConfigureAwait(false);
            Enum.GetValues(typeof(DmeV21TransmitParam)).Cast<DmeV21TransmitParam>().ForEach(c =>
                DmeV2M1Helper.GetConfiguration(data, c).AlarmEnable = newValue);
            await DmeV2M1Helper.SetTransmitConfiguration(_dme, _channel, data).ConfigureAwait(false);
            // After the write, Apply is called on the device configuration to commit the pending
            // change.
            await _dme.Cfg.Apply();
        }


    }
}
