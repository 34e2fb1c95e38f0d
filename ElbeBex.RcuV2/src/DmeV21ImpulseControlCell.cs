/*
 * A grid check-box cell that turns alarm monitoring on or off for every impulse parameter of one
 * DME kit at once. The tooltip follows the cell's three-state Value: true means all alarms are on,
 * false means all are off, and null means mixed, in which case the tooltip lists the parameters
 * whose alarm is on. A commit reads the kit's impulse configuration, sets AlarmEnable on each
 * parameter, writes the configuration back and then applies the device configuration. The logging
 * hooks record the device path, its map display name, the kit and the current user, and a failure
 * also shows an error dialog.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using NLog;
using ElbeBex.Core;
using Net.Services.Beacons;
using Net.Services.Rcu;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.View;
using Net.Services;
using Net.Services.CDMEv21;
using Net.Services.CfgDmeV21;

namespace ElbeBex.RcuV2
{
    public class DmeV21ImpulseControlCell : CheckBoxGridCell<ImpulseStat, CDMEv21ModulatorBound>
    {
        [NotNull]
        private readonly IDmeV2M1 _dme;

        private readonly DmeV21KitEnum _channel;

        [NotNull]
        private readonly IAuthService _authService;

        [NotNull]
        private readonly IMapService _map;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public DmeV21ImpulseControlCell([NotNull] IDmeV2M1 dme, DmeV21KitEnum channel, [NotNull] IAuthService authService, [NotNull] IMapService map)
        {
            if (dme == null)
            {
                throw new ArgumentNullException(nameof(dme));
            }

            if (authService == null)
            {
                throw new ArgumentNullException(nameof(authService));
            }

            if (map == null)
            {
                throw new ArgumentNullException(nameof(map));
            }

            // Checking IsDefined rejects integer values cast into the enum that name no kit, so an
            // invalid kit fails here rather than later inside the configuration helpers.
            if (!Enum.IsDefined(typeof(DmeV21KitEnum), channel))
            {
                throw new InvalidEnumArgumentException(nameof(channel), (int) channel, typeof(DmeV21KitEnum));
            }

            _dme = dme;
            _channel = channel;
            _authService = authService;
            _map = map;
        }

        protected override string InternalGetTooltip(Sample<CDMEv21ModulatorBound> data)
        {
            if (!IsEnabled)
            {
                return RS.CheckBoxGridCell_ControlUnknown;
            }

            // Value is a nullable bool, so each of true and false is tested explicitly and null
            // falls through to the mixed case.
            if (Value == true)
            {
                return RS.CheckBoxGridCell_ControlEnableAll;
            }

            if (Value == false)
            {
                return RS.CheckBoxGridCell_ControlDisableAll;
            }

            // In the mixed case the enabled parameters are taken from the sampled configuration,
            // so the list matches the data shown. For example, if two of three parameters have
            // AlarmEnable set to Enabled, their display names are joined with ", ".
            var enabledParts =
                from c in Enum.GetValues(typeof(DmeV21ImpulseParam)).Cast<DmeV21ImpulseParam>()
                where DmeV2M1Helper.GetConfiguration(data.Value, c).AlarmEnable == CDMEv21AlarmEnabledEnum.Enabled
                select c;

            return string.Format(RS.CheckBoxGridCell_ControlsParts,
                string.Join(", ", enabledParts.Select(c => DmeV2M1Helper.GetDisplayName(c))));
        }

        protected override void InternalLogErrorCommitChanges(bool? value, Exception exception)
        {
            _logger.Error(exception, "Error to edit complex {0}({1}) configuration '{2}' by {3}",
                _dme.DevicePath, _map.GetDevice(_dme.DevicePath)?.DisplayName, _channel, _authService.CurrentUser?.UserName);
            // The error dialog names the kit by its display name, while the log entry above uses
            // the raw enum value.
            IoC.Get<IWindowManager>().ShowError(RS.ControlStateCellViewModel_CommitChanges_ErrorCaption,
                string.Format(RS.ControlStateCellViewModel_CommitChanges_Error, DmeV2M1Helper.GetDisplayName(_channel)), exception);
        }

        protected override void InternalLogSuccessCommitChanges(bool? value)
        {
            _logger.Info("User '{0}' edit complex {1}({2}) configuration '{3}'  New value: {4} ",
                _authService.CurrentUser?.UserName, _dme.DevicePath, _map.GetDevice(_dme.DevicePath)?.DisplayName, _channel, value);
        }

        protected override async Task InternalCommitChanges(bool? value)
        {
            // A null value is the mixed state, which gives no single target, so nothing is written
            // to the device.
            if (value == null)
            {
                return;
            }

            var newValue = value.Value ? CDMEv21AlarmEnabledEnum.Enabled : CDMEv21AlarmEnabledEnum.Disabled;
            // A fresh configuration is read and only AlarmEnable is changed, so every other
            // impulse setting is written back as it was read.
            var data = await DmeV2M1Helper.GetImpulseConfiguration(_dme, _channel).ConfigureAwait(false);
            Enum.GetValues(typeof(DmeV21ImpulseParam)).Cast<DmeV21ImpulseParam>().ForEach(c => DmeV2M1Helper.GetConfiguration(data, c).AlarmEnable = newValue);
            await DmeV2M1Helper.SetImpulseConfiguration(_dme, _channel, data).ConfigureAwait(false);
            // Apply runs only after SetImpulseConfiguration has finished. ConfigureAwait(true)
            // makes the continuation return to the captured context.
            await _dme.Cfg.Apply().ConfigureAwait(true);
        }
    }
}
