/*
 * Provides a grid row for one glide control channel. It holds five cells that share the same glide
 * device, channel, auth service and map service: a control cell, three limit cells for SWR, Power
 * and DevCur, and a gain cell. Configuration is read from the glide device for the row's channel.
 * Real-time statistics come from the active monitoring device only while the complex status
 * reports no error and the On state; otherwise the row yields null statistics.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgGlideV2;
using Net.Services.Drivers.MonDevILSv3;
using Net.Services.Rcu;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
    public class GlideControlRow : ExtendedGridRow<SSimpleStats, MonDevILSv3SChannelConfigurationBasicSingle>
    {
        private readonly GlideControlChannelEnum _channel;
        private readonly IGlideV2 _glide;
        [NotNull] private readonly IMapService _map;
        private IAuthService _authService;

        public GlideControlRow(GlideControlChannelEnum channel, [NotNull] IGlideV2 glide, [NotNull] IMapService map, [NotNull] IAuthService authService, TormenoTracer trace) : base(channel.ToString())
        {
            if (glide == null) throw new ArgumentNullException(nameof(glide));
            if (map == null) throw new ArgumentNullException(nameof(map));
            if (authService == null) throw new ArgumentNullException(nameof(authService));
            // An out-of-range channel value is rejected here, before any cell is built for it.
            if (!Enum.IsDefined(typeof(GlideControlChannelEnum), channel)) throw new InvalidEnumArgumentException(nameof(channel), (int)channel, typeof(GlideControlChannelEnum));

            _channel = channel;
            _glide = glide;
            _map = map;
            _authService = authService;

            DisplayName = channel.GetDisplayName();

            // The cells are added in this order (control, SWR, Power, DevCur limits, gain), which
            // is the order they appear in the row's item list.
            Items.AddRange(new ExtendedGridCell<SSimpleStats, MonDevILSv3SChannelConfigurationBasicSingle>[]
            {
                new GlideControlControlCell(_glide, channel, _authService, _map),
                new GlideControlLimitCell(_glide, channel, GlideControlChannelLimitParam.SWR, _authService, _map, trace),
                new GlideControlLimitCell(_glide, channel, GlideControlChannelLimitParam.Power, _authService, _map, trace),
                new GlideControlLimitCell(_glide, channel, GlideControlChannelLimitParam.DevCur, _authService, _map, trace),
                new GlideControlGainCell(_glide, channel, _authService, _map),
            });
        }

        protected override Task<MonDevILSv3SChannelConfigurationBasicSingle> InternalReadCfg()
        {
            return _glide.GetConfiguration(_channel);
        }

        protected override Task<SSimpleStats> InternalReadRtt()
        {
            // Statistics are requested only when the complex reports no error and is On; in any
            // other state the row gets null rather than a stale or failing read.
            if (!_glide.ComplexStatus.Value.IsError && _glide.ComplexStatus.Value?.Value.State == ComplexStateEnum.On)
            {
                // If there is no active monitoring device, the row gets a completed task with a
                // null result rather than a null task, so awaiting callers always receive a value.
                return _glide.MonDev.Active?.GetStatistic(_channel) ?? Task.FromResult<SSimpleStats>(null);
            }
            else
            {
                return Task.FromResult<SSimpleStats>(null);
            }
        }
    }
}
