/*
 * One grid row for a single glide transmit channel. The constructor validates its arguments, then
 * adds a control cell, one limit cell per GlideTransmitLimitParamEnum value and one gain cell per
 * GlideTransmitGainParam value, in that order. InternalReadCfg returns the channel's configuration
 * from the device. InternalReadRtt asks for live statistics only while the complex is error-free
 * and Enabled.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgGlideV2;
using Net.Services.Drivers.MonDevILSv3;
using Net.Services.Rcu;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
    public class GlideTransmitRow : ExtendedGridRow<SNarrPlusWideSimpleStat, MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide>
    {
        private readonly GlideTransmitChannelEnum _channel;
        private readonly IGlideV2 _glide;

        public GlideTransmitRow(GlideTransmitChannelEnum channel, [NotNull] IGlideV2 glide, [NotNull] Net.Services.IMapService map,
            [NotNull] IAuthService auth, TormenoTracer trace) : base(channel.ToString())
        {
            if (glide == null) throw new ArgumentNullException(nameof(glide));
            if (map == null) throw new ArgumentNullException(nameof(map));
            if (auth == null) throw new ArgumentNullException(nameof(auth));
            // Rejects values that are not named members, such as a cast integer like
            // (GlideTransmitChannelEnum)999.
            if (!Enum.IsDefined(typeof(GlideTransmitChannelEnum), channel))
                throw new InvalidEnumArgumentException(nameof(channel), (int)channel, typeof(GlideTransmitChannelEnum));

            _channel = channel;
            _glide = glide;
            DisplayName = _channel.GetDisplayName();
            // The control cell must be added first, because the grid's CheckBoxColumn uses index
            // 0.
            Items.Add(new GlideTransmitControlCell(glide, channel, auth, map));
            Items.AddRange(((GlideTransmitLimitParamEnum[])Enum.GetValues(typeof(GlideTransmitLimitParamEnum))).Select((v, i) => new GlideTransmitLimitCell(glide, _channel, v, auth, map, trace)
            {
                DisplayName = v.GetDisplayName() + "," + v.GetDisplayUnits()
            }));
            Items.AddRange(((GlideTransmitGainParam[])Enum.GetValues(typeof(GlideTransmitGainParam))).Select((v, i) => new GlideTransmitGainCell(glide, _channel, v, auth, map)
            {
                DisplayName = v.GetDisplayName()
            }));
        }

        protected override Task<MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide> InternalReadCfg()
        {
            return _glide.GetConfiguration(_channel);
        }

        protected override Task<SNarrPlusWideSimpleStat> InternalReadRtt()
        {
            // Statistics are requested only when the status is not an error and the state is
            // Enabled. In every other case the result is a completed task holding null.
            if (!_glide.ComplexStatus.Value.IsError && _glide.ComplexStatus.Value?.Value.State == ComplexStateEnum.Enabled)
            {
                // When there is no active monitoring device, Active is null and the ?? fallback
                // also yields a null result instead of a null task.
                return _glide.MonDev.Active?.GetStatistic(_channel) ?? Task.FromResult<SNarrPlusWideSimpleStat>(null);
            }
            return Task.FromResult<SNarrPlusWideSimpleStat>(null);
        }
    }
}
