/*
 * Shows and edits one configuration parameter of one localizer device in a grid. The value comes
 * from a LocModRev4ConfigParam object. On commit the cell reads the device's whole configuration,
 * sets this parameter as a double, writes it back and applies it only when asked. Logs record the
 * device path, the map's display name, the device enum value and the current user.
 */
using System;
using System.Threading.Tasks;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgLocV2;
using NLog;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
	public class LocModConfigCell : TextBoxGridCell<System.Reactive.Unit, LocModRev4ConfigParam>
	{
		private readonly ILocalizerV2 _localizer;
		private readonly LocModConfigDeviceEnum _device;
		private readonly LocModConfigParamEnum _param;
		private readonly IAuthService _authService;
		private readonly IMapService _map;
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public LocModConfigCell([NotNull] ILocalizerV2 localizer, LocModConfigDeviceEnum device, LocModConfigParamEnum param, [NotNull] IAuthService authService, [NotNull] IMapService map)
		{
			if (localizer == null)
				throw new ArgumentNullException(nameof(localizer));
			if (authService == null)
				throw new ArgumentNullException(nameof(authService));
			if (map == null)
				throw new ArgumentNullException(nameof(map));

			_localizer = localizer;
			_device = device;
			_param = param;
			_authService = authService;
			_map = map;
		}

		/// <summary>
		/// The Unit sample carries no live data, so updates are ignored.
		/// </summary>
		public override void Update(CommonKit.Sample<System.Reactive.Unit> data)
		{

		}

		protected override decimal? InternalSelectEditedValue(LocModRev4ConfigParam dataValue)
		{
			// Converts the parameter read from the configuration object to decimal for the edit
			// box.
			return (decimal)LocalizerV2Helper.GetConfiguration(dataValue, _param);
		}

		protected override void InternalLogErrorCommitChanges(decimal editedValue, Exception ex)
		{
			// The error log names the device enum value but not the parameter.
			_logger.Error(ex, "Error to edit complex {0}({1}) configuration '{2}' by {3}", _localizer.DevicePath,
				_map.GetDevice(_localizer.DevicePath)?.DisplayName, _device, _authService.CurrentUser?.UserName);
		}

		protected override async Task<decimal> InternalWriteAndReadValue(decimal editedValue, bool withApply)
		{
			// A fresh read keeps every other parameter at the device's current value; the code
			// after ConfigureAwait(false) may continue off the UI thread.
			var o = await LocalizerV2Helper.GetConfiguration(_localizer, _device).ConfigureAwait(false);

			// The decimal is converted to double, so digits beyond double precision are lost.
			LocalizerV2Helper.SetConfiguration(o, _param, (double)editedValue);

			await LocalizerV2Helper.SetConfiguration(_localizer, _device, o).ConfigureAwait(false);
			if (withApply)
				await _localizer.Cfg.Apply();
			// The result comes from the written object o rather than a new device read.
			return (decimal)LocalizerV2Helper.GetConfiguration(o, _param);
		}

		protected override void InternalLogSuccessCommitChanges(decimal editedValue)
		{
			_logger.Info(
				$"User '{_authService.CurrentUser?.UserName}' edit complex {_localizer.DevicePath}({_map.GetDevice(_localizer.DevicePath)?.DisplayName}) configuration '{_device}' . New value: {editedValue} ");
		}
	}
}
