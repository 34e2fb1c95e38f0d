/*
 * Grid row for one glide modulation channel, holding a control cell followed by one limit cell per
 * modulation parameter. The configuration read returns the channel's basic limits. The real-time
 * read returns the channel's statistics only when the complex status has no error and the state is
 * Working; otherwise it returns null. The tracer is passed only to the limit cells.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers;
using Net.Services.Drivers.CfgGlideV2;
using Net.Services.Drivers.GlideModRev3;
using Net.Services.Rcu;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
	public class GlideModRow : ExtendedGridRow<SNarrPlusWideSimpleStat, GlideModRev3SNarrPlusWideBasicLimits>
	{
		private readonly GlideModChannelEnum _channel;
		private readonly IGlideV2 _glide;

		public GlideModRow(GlideModChannelEnum channel, [NotNull] IGlideV2 glide, [NotNull] IAuthService authService, [NotNull] IMapService map, TormenoTracer trace) : base(channel.ToString())
		{
			if (glide == null)
				throw new ArgumentNullException(nameof(glide));
			if (authService == null)
				throw new ArgumentNullException(nameof(authService));
			if (map == null)
				throw new ArgumentNullException(nameof(map));

			_channel = channel;
			_glide = glide;

			DisplayName = GlideV2Helper.GetDisplayName(channel);

			// The control cell comes first, then the limit cells in parameter enum order.
			Items.Add(new GlideModControlCell(glide, channel, authService, map));
			Items.AddRange(
				Enum.GetValues(typeof(GlideModParamEnum)).Cast<GlideModParamEnum>().Select(c => new GlideModLimitCell(glide, channel, c, authService, map, trace)));
		}

		protected override async Task<GlideModRev3SNarrPlusWideBasicLimits> InternalReadCfg()
		{
			return await GlideV2Helper.GetConfiguration(_glide, _channel);
		}

		protected override Task<SNarrPlusWideSimpleStat> InternalReadRtt()
		{
			// An error or a non-Working state yields null statistics without querying the device.
			if (_glide.ComplexStatus.Value.IsError || _glide.ComplexStatus.Value?.Value.State != ComplexStateEnum.Working)
				return Task.FromResult<SNarrPlusWideSimpleStat>(null);
			// If the helper returns no task, a completed task holding null is used, so the caller
			// always has something to await.
			return GlideV2Helper.GetStatistic(_glide, _channel) ?? Task.FromResult<SNarrPlusWideSimpleStat>(null);
		}
	}
}
