/*
 * One grid row for a single localizer receive channel. It holds a control cell, one
 * LocControlLimitCell per LocControlChannelLimitParam value and one gain cell, which match columns
 * 0, 1 onward, and the gain column. It reads the channel configuration and wide external-channel
 * statistics.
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

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Строка таблица управления для каналов
    /// </summary>
    public class LocControlRow : ExtendedGridRow<SSimpleStats, MonDevILSv3SChannelConfigurationBasicSingle>
    {
        private readonly EAdditionalyAntEnum _channel;
        private readonly ILocalizerV2 _localizer;

        /// <summary>
        /// Unlike GlideTransmitRow, this constructor checks nothing. A null localizer, authService
        /// or map is rejected only later, when LocControlControlCell's constructor throws.
        /// </summary>
        public LocControlRow(EAdditionalyAntEnum channel, ILocalizerV2 localizer, Net.Services.IMapService map, IAuthService authService,
            TormenoTracer trace) : base(channel.ToString())
        {
            

            _channel = channel;
            _localizer = localizer;

            DisplayName = _channel.GetDisplayName();
            Items.Add(new LocControlControlCell(localizer, channel,authService,map));
            Items.AddRange(((LocControlChannelLimitParam[]) Enum.GetValues(typeof(LocControlChannelLimitParam))).Select(c => new LocControlLimitCell(localizer, channel, c, authService, map,trace)));
            Items.Add(new LocControlGainCell(localizer, channel, authService, map));
        }

        protected override Task<MonDevILSv3SChannelConfigurationBasicSingle> InternalReadCfg()
        {
            return _localizer.GetConfiguration(_channel);
        }

        protected override Task<SSimpleStats> InternalReadRtt()
        {
            // Statistics are read only when the complex status is not an error and its state is
            // Enabled; otherwise the task completes with null.
            if (!_localizer.ComplexStatus.Value.IsError && _localizer.ComplexStatus.Value?.Value.State == ComplexStateEnum.Enabled)
            {
                // When there is no active monitoring device, the ?? fallback returns a completed
                // task with null instead of a null task.
                return _localizer.MonDev.Active?.GetExternalChannelStatWide(_channel) ?? Task.FromResult<SSimpleStats>(null);
            }
            return Task.FromResult<SSimpleStats>(null);
        }
    }
}
