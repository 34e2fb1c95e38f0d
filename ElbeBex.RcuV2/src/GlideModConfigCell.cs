/*
 * Shows and edits one configuration parameter of one glide channel in a grid. The shown value is
 * taken from a GlideModRev3ChannelLevel configuration object. On commit the cell reads the
 * channel's whole configuration from the device, changes only its own parameter, writes the object
 * back and applies it if asked. Success and error logs record the device path, the device display
 * name from the map service, the channel and the current user.
 */
using System;
using System.Threading.Tasks;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgGlideV2;
using NLog;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
	public class GlideModConfigCell : TextBoxGridCell<System.Reactive.Unit, GlideModRev3ChannelLevel>
	{
		private readonly IGlideV2 _glide;
		private readonly GlideModConfigChannelEnum _channel;
		private readonly GlideModConfigParamEnum _param;
		private readonly IAuthService _authService;
		private readonly IMapService _map;
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public GlideModConfigCell([NotNull] IGlideV2 glide, GlideModConfigChannelEnum channel, GlideModConfigParamEnum param, [NotNull] IAuthService authService, [NotNull] IMapService map)
		{
			if (glide == null)
				throw new ArgumentNullException(nameof(glide));
			if (authService == null)
				throw new ArgumentNullException(nameof(authService));
			if (map == null)
				throw new ArgumentNullException(nameof(map));

			// The header joins the channel and parameter names with ", ", so each cell is labelled
			// by both.
			DisplayName = GlideV2Helper.GetDisplayName(channel) + ", " + GlideV2Helper.GetDisplayName(param);

			_glide = glide;
			_channel = channel;
			_param = param;
			_authService = authService;
			_map = map;
		}

		public override void Update(CommonKit.Sample<System.Reactive.Unit> data)
		{
			// The real-time sample is a Unit and carries no data, so there is nothing to show
			// between configuration reads.
			return;
		}

		protected override decimal? InternalSelectEditedValue(GlideModRev3ChannelLevel dataValue)
		{
			return (decimal)GlideV2Helper.GetConfiguration(dataValue, _param);
		}

		protected override void InternalLogErrorCommitChanges(decimal editedValue, Exception ex)
		{
			_logger.Error(ex, "Error to edit complex {0}({1}) configuration '{2}' by {3}", _glide.DevicePath,
				_map.GetDevice(_glide.DevicePath)?.DisplayName, _channel, _authService.CurrentUser?.UserName);
		}

		protected override async Task<decimal> InternalWriteAndReadValue(decimal editedValue, bool withApply)
		{
			// A fresh read of the whole channel object lets the other parameters keep the device's
			// current values. After ConfigureAwait(false), the remaining steps may run off the UI
			// thread.
			var o = await GlideV2Helper.GetConfiguration(_glide, _channel).ConfigureAwait(false);

			GlideV2Helper.SetConfiguration(o, _param, (double)editedValue);

			await GlideV2Helper.SetConfiguration(_glide, _channel, o).ConfigureAwait(false);
			// Without withApply the written configuration is not applied here; a later Cfg.Apply,
			// such as the view model's ApplySettings, does that.
			if (withApply)
				await _glide.Cfg.Apply();
			// The result is read back from the written object o, not from a new device read.
			return (decimal)GlideV2Helper.GetConfiguration(o, _param);
		}

		protected override void InternalLogSuccessCommitChanges(decimal editedValue)
		{
			_logger.Info(
				$"User '{_authService.CurrentUser?.UserName}' edit complex {_glide.DevicePath}({_map.GetDevice(_glide.DevicePath)?.DisplayName}) configuration '{_channel}' . New value: {editedValue} ");
		}
	}
}
