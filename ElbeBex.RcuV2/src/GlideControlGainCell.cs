/*
 * Gain cell for one glide monitor channel. It shows the measured Power average from the active
 * monitor and edits the channel's Gain setting. Writes read the channel configuration, replace
 * Gain, write it back and optionally apply it. WaitUntilLevelUpdate polls the active monitor until
 * its statistics report a non-zero CountAvg or time runs out.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers;
using Net.Services.Drivers.CfgGlideV2;
using Net.Services.Drivers.MonDevILSv3;
using NLog;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
	public class GlideControlGainCell : GainGridCell<SSimpleStats, MonDevILSv3SChannelConfigurationBasicSingle>
	{
		private readonly IGlideV2 _glide;
		private readonly GlideControlChannelEnum _channel;
		private readonly IAuthService _authService;
		private readonly IMapService _map;
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public GlideControlGainCell([NotNull] IGlideV2 glide, GlideControlChannelEnum channel, [NotNull] IAuthService authService, [NotNull] IMapService map)
		{
			if (glide == null)
				throw new ArgumentNullException(nameof(glide));
			if (authService == null)
				throw new ArgumentNullException(nameof(authService));
			if (map == null)
				throw new ArgumentNullException(nameof(map));

			DisplayName = channel.GetDisplayName();

			_glide = glide;
			_channel = channel;
			_authService = authService;
			_map = map;
		}

		/// <summary>
		/// Auto-configuration groups cells by the channel's enum name, using the "G" format.
		/// </summary>
		public override string AutoConfigGroup => _channel.ToString("G");

		protected override double? InternalSelectViewedValue(SSimpleStats dataValue)
		{
			return dataValue.GetStatistic(GlideControlChannelLimitParam.Power).Avg;
		}

		protected override decimal? InternalSelectEditedValue(MonDevILSv3SChannelConfigurationBasicSingle dataValue)
		{
			return dataValue.Gain;
		}

		protected override void InternalLogErrorCommitChanges(decimal editedValue, Exception ex)
		{
			_logger.Error(ex, "Error to edit complex {0}({1}) configuration '{2}' by {3}", _glide.DevicePath,
				_map.GetDevice(_glide.DevicePath)?.DisplayName, _channel, _authService.CurrentUser?.UserName);
		}

		/// <summary>
		/// The edited decimal is cast to long, dropping any fraction, so 12.7 becomes 12. The
		/// stored Gain is returned, so callers see the truncated value.
		/// </summary>
		protected override async Task<decimal> InternalWriteAndReadValue(decimal editedValue, bool withApply)
		{
			var o = await _glide.GetConfiguration(_channel).ConfigureAwait(false);

			o.Gain = (long)editedValue;

			await _glide.SetConfiguration(_channel, o).ConfigureAwait(false);
			// Without withApply, the change is written but not applied.
			if (withApply)
				await _glide.Cfg.Apply();
			return o.Gain;
		}

		protected override void InternalLogSuccessCommitChanges(decimal editedValue)
		{
			_logger.Info(
				$"User '{_authService.CurrentUser?.UserName}' edit complex {_glide.DevicePath}({_map.GetDevice(_glide.DevicePath)?.DisplayName}) configuration '{_channel}'. New value: {editedValue} ");
		}

		/// <summary>
		/// Polls every 500 ms until MaxDelayAfterUdpate elapses. With no active monitor the count
		/// is taken as 0 and waiting goes on; a failed read is ignored and retried. Cancellation
		/// seen at the start of the loop returns false, but cancellation during the delay ends the
		/// wait with the exception from Task.Delay.
		/// </summary>
		protected override async Task<bool> WaitUntilLevelUpdate(GainConfigParams config, CancellationToken cancelToken)
		{
			var t = DateTime.Now;
			while (DateTime.Now - t < config.MaxDelayAfterUdpate)
			{
				try
				{
					if (cancelToken.IsCancellationRequested)
						return false;

					if ((_glide.MonDev.Active == null ? 0 : (await _glide.MonDev.Active.GetStatistic(_channel)).CountAvg) != 0)
						return true;
				}
				catch (Exception)
				{
				}
				await Task.Delay(500, cancelToken);
			}
			return false;
		}

		/// <summary>
		/// Returns null when no monitor is active; otherwise returns the Power average from a fresh
		/// statistics read.
		/// </summary>
		protected override async Task<double?> GetViewValue()
		{
			if (_glide.MonDev.Active == null)
				return null;
			var dataValue = await _glide.MonDev.Active.GetStatistic(_channel);
			return InternalSelectViewedValue(dataValue);
		}
	}
}
