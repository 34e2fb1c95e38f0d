/*
 * Builds one grid row per localizer transmitter channel and feeds it both stored configuration and
 * live statistics. Cells are added in a fixed order: the alarm control cell, then one
 * LocTransmitLimitCell per LocTransmitChannelLimitParam value, then one LocTransmitGainCell per
 * LocTransmitChannelParamGain value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgLocV2;
using Net.Services.Drivers.MonDevILSv3;
using Net.Services.Rcu;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// This is one row of the transmitter grid, tied to a single ChannelNumberEnum channel.
    /// </summary>
    public class LocTransmitRow : ExtendedGridRow<SNarrPlusWideFullStat, MonDevILSv3SChannelConfigurationFullNarrAndWideLoc>
    {
        private readonly ChannelNumberEnum _channel;
        private readonly ILocalizerV2 _glide;

        public LocTransmitRow(ChannelNumberEnum channel, [NotNull] ILocalizerV2 glide, [NotNull] Net.Services.IMapService map,
            [NotNull] IAuthService auth, TormenoTracer trace) : base(channel.ToString())
        {
            if (glide == null) throw new ArgumentNullException(nameof(glide));
            if (map == null) throw new ArgumentNullException(nameof(map));
            if (auth == null) throw new ArgumentNullException(nameof(auth));
            // An undefined channel is rejected, since it selects the configuration and statistics
            // read below.
            if (!Enum.IsDefined(typeof(ChannelNumberEnum), channel))
                throw new InvalidEnumArgumentException(nameof(channel), (int)channel, typeof(ChannelNumberEnum));

            _channel = channel;
            _glide = glide;
            DisplayName = _channel.GetDisplayName();
            Items.Add(new LocTransmitControlCell(glide, channel, auth, map));
            // The object initializer runs after the cell's constructor, so the "name,units" label
            // here replaces the "parameter, channel" label set there.
            Items.AddRange(((LocTransmitChannelLimitParam[])Enum.GetValues(typeof(LocTransmitChannelLimitParam))).Select((v, i) => new LocTransmitLimitCell(glide, _channel, v, auth, map, trace)
            {
                DisplayName = v.GetDisplayName() + "," + v.GetDisplayUnits()
            }));
            // Gain cells come last and are labeled only with the gain parameter's display name.
            Items.AddRange(((LocTransmitChannelParamGain[])Enum.GetValues(typeof(LocTransmitChannelParamGain))).Select((v, i) => new LocTransmitGainCell(glide, _channel, v, auth, map)
            {
                DisplayName = v.GetDisplayName()
            }));
        }

        protected override Task<MonDevILSv3SChannelConfigurationFullNarrAndWideLoc> InternalReadCfg()
        {
            // The stored configuration is always read from the localizer, whatever the complex
            // state.
            return _glide.GetConfiguration(_channel);
        }

        protected override Task<SNarrPlusWideFullStat> InternalReadRtt()
        {
            // Statistics are requested only when the complex status has no error and its state is
            // On. Otherwise, or when there is no active monitor, the task yields null; for
            // example, a complex in any state other than On gives a null sample.
            if (!_glide.ComplexStatus.Value.IsError && _glide.ComplexStatus.Value?.Value.State == ComplexStateEnum.On)
            {
                return _glide.MonDev.Active?.ChannelStatFullLoc(_channel) ?? Task.FromResult<SNarrPlusWideFullStat>(null);
            }
            return Task.FromResult<SNarrPlusWideFullStat>(null);
        }
    }
}
