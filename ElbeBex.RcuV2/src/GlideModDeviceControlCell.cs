/*
 * Implements a tri-state check box cell that switches alarm enabling for every
 * GlideModDeviceParamEnum parameter of one glide kit at once. The tooltip follows the check box
 * state: unknown when the cell is disabled, all enabled when checked, all disabled when unchecked,
 * and for the indeterminate state a list of the parameters whose alarm is enabled. Committing
 * reads the kit's configuration, sets every parameter's AlarmEnable to the chosen value, writes it
 * back and applies the device configuration. Success and failure are logged with device path,
 * device display name, kit and user, and failures are also shown to the user in an error window.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgGlideV2;
using Net.Services.Drivers.GlideModRev3;
using Newtonsoft.Json;
using NLog;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    public class GlideModDeviceControlCell : CheckBoxGridCell<SBasicStats, GlideModRev3SBasicLimits>
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IGlideV2 _glide;
        private readonly GlideKitEnum _kit;
        private readonly IAuthService _authService;
        private readonly IMapService _map;

        public GlideModDeviceControlCell([NotNull] IGlideV2 glide, GlideKitEnum kit, [NotNull] IAuthService authService, [NotNull] IMapService map)
        {
            if (glide == null) throw new ArgumentNullException(nameof(glide));
            if (authService == null) throw new ArgumentNullException(nameof(authService));
            if (map == null) throw new ArgumentNullException(nameof(map));
            if (!Enum.IsDefined(typeof(GlideKitEnum), kit)) throw new InvalidEnumArgumentException(nameof(kit), (int)kit, typeof(GlideKitEnum));

            _glide = glide;
            _kit = kit;
            _authService = authService;
            _map = map;
        }

        protected override string InternalGetTooltip(Sample<GlideModRev3SBasicLimits> data)
        {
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

            // Reaching here means Value is null, i.e. the parameters are mixed; for example, if
            // only two parameters have alarms enabled, the tooltip lists just those two display
            // names joined by ", ".
            var parts = Enum.GetValues(typeof(GlideModDeviceParamEnum))
                .Cast<GlideModDeviceParamEnum>()
                .Where(c => data.Value.GetConfiguration(c).AlarmEnable == GlideModRev3AlarmEnabledEnum.Enabled);
            return string.Format(RS.CheckBoxGridCell_ControlsParts, string.Join(", ", parts.Select(c => c.GetDisplayName())));
        }

        protected override void InternalLogErrorCommitChanges(bool? value, Exception exception)
        {
            // The map lookup and user name use null-conditional access, so a device missing from
            // the map or no current user still lets the error be logged.
            _logger.Error(exception, "Error to edit complex {0}({1}) configuration '{2}' by {3}", _glide.DevicePath, _map.GetDevice(_glide.DevicePath)?.DisplayName, _kit, _authService?.CurrentUser?.UserName);
            IoC.Get<IWindowManager>().ShowError(RS.ControlStateCellViewModel_CommitChanges_ErrorCaption, string.Format(RS.LocModControlCell_InternalLogErrorCommitChanges_Error, _kit.GetDisplayName()), exception);
        }

        protected override void InternalLogSuccessCommitChanges(bool? value)
        {
            _logger.Info("User '{0}' edit complex {1}({2}) configuration '{3}'  New value: {4} ", _authService?.CurrentUser?.UserName, _glide.DevicePath, _map.GetDevice(_glide.DevicePath)?.DisplayName, _kit, JsonConvert.SerializeObject(value));
        }

        protected override async Task InternalCommitChanges(bool? value)
        {
            // An indeterminate (null) value has no single setting to write to all parameters, so
            // nothing is committed.
            if (value == null)
                return;
            var newValue = value.Value
                ? GlideModRev3AlarmEnabledEnum.Enabled
                : GlideModRev3AlarmEnabledEnum.Disabled;

            // The current configuration is read first so that only AlarmEnable changes and every
            // other field is written back with its existing value.
            var data = await _glide.GetConfiguration(_kit).ConfigureAwait(false);
            Enum.GetValues(typeof(GlideModDeviceParamEnum)).Cast<GlideModDeviceParamEnum>().ForEach(c => data.GetConfiguration(c).AlarmEnable = newValue);
            await _glide.SetConfiguration(_kit, data).ConfigureAwait(false);
            // Writing the configuration is followed by Apply so the new alarm settings take effect
            // on the device.
            await _glide.Cfg.Apply();
        }
    }
}
