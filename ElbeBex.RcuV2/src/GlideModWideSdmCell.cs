/*
 * Editable grid cell for one channel's wide SDM setting on a glide device. It shows the SDM from
 * the channel's B level multiplied by 100. A committed entry is divided by 100 and written into a
 * freshly read configuration, optionally applied, and read back so the caller sees the stored
 * value. Commits are logged with the device path, device name, channel and user.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgGlideV2;
using NLog;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;
using Net.Services;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Широкий канал ССМ для ГПМ
    /// </summary>
    public class GlideModWideSdmCell : TextBoxGridCell<Unit, GlideModRev3ChannelLevel>
    {
        private readonly IGlideV2 _glide;
        private readonly GlideModConfigChannelEnum _channel;
        private readonly IAuthService _authService;
        private readonly IMapService _map;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public GlideModWideSdmCell([NotNull] IGlideV2 glide, GlideModConfigChannelEnum channel, [NotNull] IAuthService authService, [NotNull] IMapService map)
        {
            if (glide == null)
                throw new ArgumentNullException(nameof(glide));
            if (authService == null)
                throw new ArgumentNullException(nameof(authService));
            if (map == null)
                throw new ArgumentNullException(nameof(map));

            DisplayName = GlideV2Helper.GetDisplayName(channel) + ", ШК СГМ";
            _glide = glide;
            _channel = channel;
            _authService = authService;
            _map = map;
        }


        /// <summary>
        /// The Unit sample carries no data, so nothing is taken from it.
        /// </summary>
        public override void Update(CommonKit.Sample<Unit> data)
        {
        }

        protected override decimal? InternalSelectEditedValue(GlideModRev3ChannelLevel dataValue)
        {
            // A NaN SDM becomes null; otherwise a stored 0.4 is shown as 40.
            var value = GlideV2Helper.GetSdm(dataValue.B);
            if (!Double.IsNaN(value))
            {
                return (decimal)value * 100;
            }

            return null;
        }

        protected override void InternalLogErrorCommitChanges(decimal editedValue, Exception ex)
        {
            _logger.Error(ex, "Error to edit complex {0}({1}) Wide SDM configuration '{2}' by {3}", _glide.DevicePath, _map.GetDevice(_glide.DevicePath)?.DisplayName, _channel, _authService.CurrentUser?.UserName);
        }

        protected override async Task<decimal> InternalWriteAndReadValue(decimal editedValue, bool withApply)
        {
            // Reverses the display scale: an entry of 40 is written as 0.4.
            editedValue /= 100;
            // The configuration is fetched fresh so every other field of the channel is written
            // back unchanged.
            var d = await GlideV2Helper.GetConfiguration(_glide, _channel).ConfigureAwait(false);
            GlideV2Helper.SetSdm(d.B, (double)editedValue);

            await GlideV2Helper.SetConfiguration(_glide, _channel, d).ConfigureAwait(false);

            if (withApply)
            {
                await _glide.Cfg.Apply();
            }

            // Reading again returns what the device actually kept.
            var newValue = await GlideV2Helper.GetConfiguration(_glide, _channel);

            // A NaN read back is returned as 0.
            return InternalSelectEditedValue(newValue) ?? 0;
        }

        protected override void InternalLogSuccessCommitChanges(decimal editedValue)
        {
            _logger.Info($"User '{_authService.CurrentUser?.UserName}' edit complex {_glide.DevicePath}({_map.GetDevice(_glide.DevicePath)?.DisplayName}) configuration '{_channel}' wide SDM . New value: {editedValue} ");
        }
    }
}
