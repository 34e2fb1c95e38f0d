/*
 * An editable text cell for the narrow DDM value of part A of one glide channel's configuration,
 * shown as a percentage. The displayed value is the stored fraction times 100. A write divides by
 * 100, changes the configuration read back from the device, stores it, applies it only when asked,
 * and then reads it again so the cell shows the stored value. There is no runtime data, because
 * the sample type is Unit, so Update does nothing.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using NLog;
using ElbeBex.Core;
using Net.Services.Beacons;
using ElbeBex.RcuV2.Annotations;
using Net.Services;
using CommonKit;
using Net.Services.Drivers.CfgGlideV2;

namespace ElbeBex.RcuV2
{
    public class GlideModNarrowDdmCell : TextBoxGridCell<Unit, GlideModRev3ChannelLevel>
    {
        [NotNull]
        private readonly IGlideV2 _glide;

        private readonly GlideModConfigChannelEnum _channel;

        [NotNull]
        private readonly IAuthService _authService;

        [NotNull]
        private readonly IMapService _map;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public GlideModNarrowDdmCell([NotNull] IGlideV2 glide, GlideModConfigChannelEnum channel,
            [NotNull] IAuthService authService, [NotNull] IMapService map)
        {
            if (glide == null) throw new ArgumentNullException(nameof(glide));
            if (authService == null) throw new ArgumentNullException(nameof(authService));
            if (map == null) throw new ArgumentNullException(nameof(map));
            DisplayName = GlideV2Helper.GetDisplayName(channel) + ", УК РГМ";
            _glide = glide;
            _channel = channel;
            _authService = authService;
            _map = map;
        }

        /// <summary>
        /// The runtime sample is Unit and carries no data, so there is nothing to refresh.
        /// </summary>
        public override void Update(Sample<Unit> data)
        {
        }


        protected override decimal? InternalSelectEditedValue(GlideModRev3ChannelLevel dataValue)
        {
            var value = GlideV2Helper.GetDdm(dataValue.A);
            // NaN is checked first because casting NaN to decimal throws. A NaN value becomes null
            // (no value), and any other value is scaled, for example 0.155 becomes 15.5.
            return double.IsNaN(value) ? (decimal?) null : (decimal) value * 100;
        }

        protected override void InternalLogErrorCommitChanges(decimal editedValue, Exception ex)
        {
            _logger.Error(ex, "Error to edit complex {0}({1}) narrow DDM configuration '{2}' by {3}",
                _glide.DevicePath, _map.GetDevice(_glide.DevicePath)?.DisplayName, _channel,
                _authService.CurrentUser?.UserName);
        }

        protected override async Task<decimal> InternalWriteAndReadValue(decimal editedValue, bool withApply)
        {
            // This reverses the display scaling, so an entry of 15.5 is stored as 0.155.
            editedValue /= 100;
            // The current configuration is read so that only the DDM of part A changes and the
            // rest is written back unchanged.
            var value = await GlideV2Helper.GetConfiguration(_glide, _channel).ConfigureAwait(false);
            GlideV2Helper.SetDdm(value.A, (double) editedValue);
            await GlideV2Helper.SetConfiguration(_glide, _channel, value).ConfigureAwait(false);
            // With withApply false the change is written but not applied, so a later apply can
            // commit it.
            if (withApply)
            {
                await _glide.Cfg.Apply().ConfigureAwait(true);
            }
            // The value is read back through the same conversion, so the caller gets what the
            // device now holds. If that reads as NaN, the method returns 0.
            return InternalSelectEditedValue(await GlideV2Helper.GetConfiguration(_glide, _channel)) ?? 0;
        }

        protected override void InternalLogSuccessCommitChanges(decimal editedValue)
        {
            _logger.Info(string.Format("User '{0}' edit complex {1}({2}) configuration '{3}' narrow DDM. New value: {4} ",
                _authService.CurrentUser?.UserName, _glide.DevicePath, _map.GetDevice(_glide.DevicePath)?.DisplayName,
                _channel, editedValue));
        }
    }
}
