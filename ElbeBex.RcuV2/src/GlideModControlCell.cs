/*
 * Backs the per-channel checkbox cell that switches the alarm flag of every glide modulation
 * parameter of one channel at once. The tooltip reads the cached limits sample. Committing true or
 * false reads the channel configuration from the device, sets each parameter's AlarmEnable, writes
 * the block back and then applies it. Success and failure are both logged with the device path,
 * its map display name, the channel and the current user name, and a failure is also shown in an
 * error dialog.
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
    public class GlideModControlCell : CheckBoxGridCell<SNarrPlusWideSimpleStat, GlideModRev3SNarrPlusWideBasicLimits>
    {
        private readonly IGlideV2 _glide;
        private readonly GlideModChannelEnum _channel;
        private readonly IAuthService _authService;
        private readonly IMapService _map;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public GlideModControlCell([NotNull] IGlideV2 glide, GlideModChannelEnum channel, [NotNull] IAuthService authService, [NotNull] IMapService map)
        {
            if (glide == null)
            {
                throw new ArgumentNullException("glide");
            }

            if (authService == null)
            {
                throw new ArgumentNullException("authService");
            }

            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            // Enum.IsDefined rejects integers cast to GlideModChannelEnum that name no member,
            // because the channel later selects which configuration block is read and written.
            if (!Enum.IsDefined(typeof(GlideModChannelEnum), channel))
            {
                throw new InvalidEnumArgumentException("channel", (int)channel, typeof(GlideModChannelEnum));
            } 

            _glide = glide;
            _channel = channel;
            _authService = authService;
            _map = map;
        }

        protected override string InternalGetTooltip(Sample<GlideModRev3SNarrPlusWideBasicLimits> data)
        {
            // A disabled cell returns the unknown-state text without looking at Value.
            if (!IsEnabled)
                return RS.CheckBoxGridCell_ControlUnknown;

            if (Value == true)
                return RS.CheckBoxGridCell_ControlEnableAll;

            if (Value == false)
                return RS.CheckBoxGridCell_ControlDisableAll;

            // Reached only when Value is neither true nor false; it lists the parameters whose
            // alarm flag is On in the sample, e.g. if only two are On, the tooltip names just
            // those two, joined by ", ".
            var arr =
                Enum.GetValues(typeof(GlideModParamEnum))
                    .Cast<GlideModParamEnum>()
                    .Where(c => GlideV2Helper.GetConfiguration(data.Value, c).AlarmEnable == GlideModRev3AlarmEnabledEnum.On);
            return string.Format(
                RS.CheckBoxGridCell_ControlsParts,
                string.Join(", ", arr.Select(c => GlideV2Helper.GetDisplayName(c))));
        }

        protected override void InternalLogErrorCommitChanges(bool? value, Exception exception)
        {
            _logger.Error(exception, "Error to edit complex {0}({1}) configuration '{2}' by {3}", 
                this._glide.DevicePath,  _map.GetDevice(_glide.DevicePath)?.DisplayName, _channel, _authService.CurrentUser?.UserName);

            // Besides logging, the error is shown through the window manager resolved from IoC,
            // with a message built from the channel's display name.
            WindowsManagerExtentions.ShowError(IoC.Get<IWindowManager>(), 
            RS.ControlStateCellViewModel_CommitChanges_ErrorCaption, string.Format(RS.LocModControlCell_InternalLogErrorCommitChanges_Error, GlideV2Helper.GetDisplayName(this._channel)), exception);
        }

        protected override void InternalLogSuccessCommitChanges(bool? value)
        {
            // The value is serialized as JSON, so a null value is logged as the word null.
            _logger.Info("User '{0}' edit complex {1}({2}) configuration '{3}'  New value: {4} ",
                _authService.CurrentUser?.UserName,
                 this._glide.DevicePath, _map.GetDevice(_glide.DevicePath)?.DisplayName, _channel, JsonConvert.SerializeObject(value));
        }

        protected override async Task InternalCommitChanges(bool? value)
        {
            // A null value changes nothing: no configuration is read or written.
            if (!value.HasValue) return;

            var newValue = value.Value ? GlideModRev3AlarmEnabledEnum.On : GlideModRev3AlarmEnabledEnum.Off;
            // Starts from the device's current configuration, so only the alarm flags change and
            // every limit is written back as it was.
            var data = await GlideV2Helper.GetConfiguration(_glide, _channel).ConfigureAwait(false);
            Enum.GetValues(typeof(GlideModParamEnum))
            .Cast<GlideModParamEnum>()
            .ForEach(c => GlideV2Helper.GetConfiguration(data, c).AlarmEnable = newValue);

            // Cfg.Apply is called only after the edited block has been written.
            await GlideV2Helper.SetConfiguration(_glide, _channel, data).ConfigureAwait(false);
            await _glide.Cfg.Apply();
        }
    }
}
