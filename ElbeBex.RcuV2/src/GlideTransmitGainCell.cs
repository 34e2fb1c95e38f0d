/*
 * A gain cell for one glide transmit channel and one gain parameter. It shows the averaged
 * statistic from monitoring data and edits an integer configuration value. A commit reads the
 * channel configuration, stores the parameter as a long, writes it back and optionally applies it.
 * During gain adjustment, WaitUntilLevelUpdate polls until the channel's averaging count becomes
 * non-zero. GetViewValue then reads fresh statistics from the active monitoring device. Cells are
 * grouped for auto configuration by channel.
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
	public class GlideTransmitGainCell : GainGridCell<SNarrPlusWideSimpleStat, MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide>
	{
		private readonly IGlideV2 _glide;
		private readonly GlideTransmitChannelEnum _channel;
		private readonly GlideTransmitGainParam _param;
		private readonly IAuthService _authService;
		private readonly IMapService _map;
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public GlideTransmitGainCell([NotNull] IGlideV2 glide, GlideTransmitChannelEnum channel, GlideTransmitGainParam param, [NotNull] IAuthService authService, [NotNull] IMapService map)
		{
			if (glide == null)
				throw new ArgumentNullException(nameof(glide));
			if (authService == null)
				throw new ArgumentNullException(nameof(authService));
			if (map == null)
				throw new ArgumentNullException(nameof(map));

			DisplayName = GlideV2Helper.GetDisplayName(channel) + ", " + GlideV2Helper.GetDisplayName(param);

			_glide = glide;
			_channel = channel;
			_param = param;
			_authService = authService;
			_map = map;
		}

		/// <summary>
		/// The "G" format gives the enum name, so every parameter cell of the same channel falls in
		/// one group.
		/// </summary>
		public override string AutoConfigGroup => _channel.ToString("G");

		protected override double? InternalSelectViewedValue(SNarrPlusWideSimpleStat dataValue)
		{
			// Shows the Avg of this parameter's statistic, which may be null.
			return GlideV2Helper.GetStatistic(dataValue, _param).Avg;
		}

		protected override decimal? InternalSelectEditedValue(MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide dataValue)
		{
			return (decimal)GlideV2Helper.GetConfiguration(dataValue, _param);
		}

		protected override void InternalLogErrorCommitChanges(decimal editedValue, Exception ex)
		{
			_logger.Error(ex, "Error to edit complex {0}({1}) configuration '{2}' '{3}' by {4}", _glide.DevicePath,
				_map.GetDevice(_glide.DevicePath)?.DisplayName, _channel, _param, _authService.CurrentUser?.UserName);
		}

		protected override async Task<decimal> InternalWriteAndReadValue(decimal editedValue, bool withApply)
		{
			var o = await GlideV2Helper.GetConfiguration(_glide, _channel).ConfigureAwait(false);

			// The decimal-to-long cast truncates toward zero: 12.7 is stored as 12 and -3.9 as -3.
			GlideV2Helper.SetConfiguration(o, _param, (long)editedValue);

			await GlideV2Helper.SetConfiguration(_glide, _channel, o).ConfigureAwait(false);
			if (withApply)
				await _glide.Cfg.Apply();
			// The result is read back from o, so after the cast above an entry of 12.7 comes back
			// as 12.
			return (decimal)GlideV2Helper.GetConfiguration(o, _param);
		}

		protected override void InternalLogSuccessCommitChanges(decimal editedValue)
		{
			_logger.Info(
				$"User '{_authService.CurrentUser?.UserName}' edit complex {_glide.DevicePath}({_map.GetDevice(_glide.DevicePath)?.DisplayName}) configuration '{_channel}' '{_param}'. New value: {editedValue} ");
		}

		protected override async Task<bool> WaitUntilLevelUpdate(GainConfigParams config, CancellationToken cancelToken)
		{
			// Elapsed time uses the wall clock. With a five-second MaxDelayAfterUdpate the loop
			// polls about ten times at the 500 ms spacing.
			var t = DateTime.Now;
			while (DateTime.Now - t < config.MaxDelayAfterUdpate)
			{
				try
				{
					if (cancelToken.IsCancellationRequested)
						return false;

					// A non-zero averaging count means fresh averaged data exists. Exceptions from
					// this read are swallowed, and polling continues.
					if (await GlideV2Helper.GetCountAvg(_glide, _channel) != 0)
						return true;
				}
				catch (Exception)
				{
				}
				// This delay is outside the try, so cancellation while waiting throws
				// TaskCanceledException to the caller. Cancellation seen at the top of the loop
				// returns false instead.
				await Task.Delay(500, cancelToken);
			}
			return false;
		}

		protected override async Task<double?> GetViewValue()
		{
			// Without an active monitoring device there is nothing to read, so the view value is
			// null.
			if (_glide.MonDev.Active == null)
				return null;
			var dataValue = await GlideV2Helper.GetStatistic(_glide.MonDev.Active, _channel);
			return InternalSelectViewedValue(dataValue);
		}
	}
}
