/*
 * Editable grid cell for one channel's wide DDM setting on a glide device. It shows the DDM read
 * from the channel's B level multiplied by 100. On commit it divides the entry by 100, writes it
 * into a freshly read configuration, optionally applies it, and re-reads the channel to return the
 * stored value. Success and failure are logged with the device path, device name, channel and
 * user.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using CommonKit;
using NLog;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgGlideV2;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Широкий канал РГМ для ГПМ
    /// </summary>
    public class GlideModWideDdmCell : TextBoxGridCell<Unit, GlideModRev3ChannelLevel>
    {
        private readonly IGlideV2 _glide;
        private readonly GlideModConfigChannelEnum _channel;
        private readonly IAuthService _authService;
        private readonly IMapService _map;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public GlideModWideDdmCell([NotNull] IGlideV2 glide, GlideModConfigChannelEnum channel, [NotNull] IAuthService authService, [NotNull] IMapService map)
        {
            if (glide == null)
                throw new ArgumentNullException(nameof(glide));
            if (authService == null)
                throw new ArgumentNullException(nameof(authService));
            if (map == null)
                throw new ArgumentNullException(nameof(map));

            DisplayName = GlideV2Helper.GetDisplayName(channel) + ", ШК РГМ";
            _glide = glide;
            _channel = channel;
            _authService = authService;
            _map = map;
        }

        /// <summary>
        /// The sample type is Unit, so it carries nothing to take a value from.
        /// </summary>
        public override void Update(Sample<Unit> data)
        {
        }

        protected override decimal? InternalSelectEditedValue(GlideModRev3ChannelLevel dataValue)
        {
            // NaN from the helper gives null instead of a number; otherwise, for example, 0.155 is
            // shown as 15.5.
            var value = GlideV2Helper.GetDdm(dataValue.B);
            if (!Double.IsNaN(value))
            {
                return (decimal)value * 100;
            }

            return null;
        }

        protected override void InternalLogErrorCommitChanges(decimal editedValue, Exception ex)
        {
            _logger.Error(ex, "Error to edit complex {0}({1}) wide DDM configuration '{2}' by {3}", _glide.DevicePath, _map.GetDevice(_glide.DevicePath)?.DisplayName, _channel, _authService.CurrentUser?.UserName);
        }

        protected override async Task<decimal> InternalWriteAndReadValue(decimal editedValue, bool withApply)
        {
            // Undoes the display scaling: an entry of 15.5 is written as 0.155.
            editedValue /= 100;
            // The whole channel configuration is read first so only the DDM of level B changes
            // when it is written back.
            var d = await GlideV2Helper.GetConfiguration(_glide, _channel).ConfigureAwait(false);
            GlideV2Helper.SetDdm(d.B, (double)editedValue);

            await GlideV2Helper.SetConfiguration(_glide, _channel, d).ConfigureAwait(false);

            if (withApply)
            {
                await _glide.Cfg.Apply();
            }

            // Re-read after writing so the caller gets the value the device kept rather than the
            // one typed.
            var newValue = await GlideV2Helper.GetConfiguration(_glide, _channel);

            // A NaN read back is returned as 0.
            return InternalSelectEditedValue(newValue) ?? 0;
        }

        protected override void InternalLogSuccessCommitChanges(decimal editedValue)
        {
            _logger.Info($"User '{_authService.CurrentUser?.UserName}' edit complex {_glide.DevicePath}({_map.GetDevice(_glide.DevicePath)?.DisplayName}) configuration '{_channel}'  wide DDM . New value: {editedValue} ");
        }
    }
}
