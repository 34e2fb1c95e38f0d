/*
 * Builds one grid row for each Glide kit and supplies data to its cells. The row reads the kit's
 * configuration and statistics, and each cell picks out its own values from them. The row holds
 * one control cell followed by one limit cell for each GlideModDeviceParamEnum value, in enum
 * order.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgGlideV2;
using Net.Services.Drivers.GlideModRev3;
using Net.Services.Rcu;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
	public class GlideModDeviceRow : ExtendedGridRow<SBasicStats, GlideModRev3SBasicLimits>
	{
		private readonly GlideKitEnum _kit;
		private readonly IGlideV2 _glide;

		public GlideModDeviceRow(GlideKitEnum kit,
			[NotNull] IGlideV2 glide,
			[NotNull] IAuthService authService, [NotNull] IMapService map, TormenoTracer trace) : base(kit.ToString())
		{
			if (glide == null)
			{
				throw new ArgumentNullException(nameof(glide));
			}

			if (authService == null)
			{
				throw new ArgumentNullException(nameof(authService));
			}

			if (map == null)
			{
				throw new ArgumentNullException(nameof(map));
			}

			if (!Enum.IsDefined(typeof(GlideKitEnum), kit))
			{
				throw new InvalidEnumArgumentException(nameof(kit), (int)kit, typeof(GlideKitEnum));
			}


			_kit = kit;
			_glide = glide;
			DisplayName = GlideV2Helper.GetDisplayName(kit);


			Items.Add(new GlideModDeviceControlCell(glide, kit, authService, map));
			Items.AddRange(Enum.GetValues(typeof(GlideModDeviceParamEnum))
				.Cast<GlideModDeviceParamEnum>().Select(c => new GlideModDeviceLimitCell(glide, kit, c, authService, map, trace)));
		}

		protected override Task<GlideModRev3SBasicLimits> InternalReadCfg()
		{
			return GlideV2Helper.GetConfiguration(_glide, _kit);
		}

		protected override Task<SBasicStats> InternalReadRtt()
		{
			// Statistics are read only when the complex status is not an error and its state is
			// Normal. Otherwise the row gets null stats.
			if (!_glide.ComplexStatus.Value.IsError && _glide.ComplexStatus.Value?.Value.State == ComplexStateEnum.Normal)
			{
				// A null task from the helper becomes a completed null result, so callers can
				// always await it.
				return GlideV2Helper.GetStatistic(_glide, _kit) ?? Task.FromResult<SBasicStats>(null);
			}
			else
			{
				return Task.FromResult<SBasicStats>(null);
			}
		}
	}
}
