/*
 * One grid row per glide configuration channel. The row holds one cell per configuration
 * parameter, followed by four narrow and wide cells. The row reads the channel's configuration
 * from the device. Its real-time read has no live data and always yields Unit.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers;
using Net.Services.Drivers.CfgGlideV2;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
	public class GlideModConfigRow : ExtendedGridRow<System.Reactive.Unit, GlideModRev3ChannelLevel>
	{
		private readonly GlideModConfigChannelEnum _channel;
		private readonly IGlideV2 _glide;

		/// <summary>
		/// The base row key is the channel's enum name, while DisplayName below holds the readable
		/// name.
		/// </summary>
		public GlideModConfigRow(GlideModConfigChannelEnum channel, [NotNull] IGlideV2 glide, [NotNull] IAuthService authService, [NotNull] IMapService map) : base(channel.ToString())
		{
			if (glide == null)
				throw new ArgumentNullException(nameof(glide));
			if (authService == null)
				throw new ArgumentNullException(nameof(authService));
			if (map == null)
				throw new ArgumentNullException(nameof(map));

			this._channel = channel;
			this._glide = glide;

			DisplayName = GlideV2Helper.GetDisplayName(channel);

			// Cell order is the parameter enum order and then the four fixed cells. The view
			// model's column indexes depend on this order.
			Items.AddRange(Enum.GetValues(typeof(GlideModConfigParamEnum)).Cast<GlideModConfigParamEnum>().Select(c => new GlideModConfigCell(glide, channel, c, authService, map)));

			Items.Add(new GlideModNarrowDdmCell(glide, channel, authService, map));
			Items.Add(new GlideModNarrowSdmCell(glide, channel, authService, map));
			Items.Add(new GlideModWideDdmCell(glide, channel, authService, map));
			Items.Add(new GlideModWideSdmCell(glide, channel, authService, map));
		}

		protected override async Task<GlideModRev3ChannelLevel> InternalReadCfg()
		{
			return await GlideV2Helper.GetConfiguration(_glide, _channel);
		}

		protected override Task<System.Reactive.Unit> InternalReadRtt()
		{
			// Produces Unit.Default on the task scheduler, so the row's real-time read completes
			// without touching the device.
			return Task.Factory.StartNew(() => System.Reactive.Unit.Default);
		}
	}
}
