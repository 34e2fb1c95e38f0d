/*
 * Builds the settings grid for the localizer modulator channels: one row per
 * LocModConfigDeviceEnum value, and in each row one LocModConfigCell per LocModConfigParamEnum
 * value. Rows read their configuration through LocalizerV2Helper and have no live data. The grid
 * applies or rolls back pending settings through the localizer's Cfg. It switches the localizer to
 * manual unit updates while the auto gain dialog is open.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgLocV2;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
	/// <summary>
	/// Settings of one localizer modulator channel, one editable number per parameter.
	/// </summary>
	public class LocModConfigRow : ExtendedGridRow<System.Reactive.Unit, LocModRev4ConfigParam>
	{
		private readonly LocModConfigDeviceEnum _device;
		private readonly ILocalizerV2 _loc;

		public LocModConfigRow(LocModConfigDeviceEnum device, [NotNull] ILocalizerV2 loc, [NotNull] IAuthService authService, [NotNull] IMapService map) : base(device.ToString())
		{
			if (loc == null)
				throw new ArgumentNullException(nameof(loc));
			if (authService == null)
				throw new ArgumentNullException(nameof(authService));
			if (map == null)
				throw new ArgumentNullException(nameof(map));

			_device = device;
			_loc = loc;
			DisplayName = device.GetDisplayName();
			// Cells are created in Enum.GetValues order, which is the order the grid uses for its
			// value columns, so cell i falls under value column i.
			Items.AddRange(Enum.GetValues(typeof(LocModConfigParamEnum)).Cast<LocModConfigParamEnum>().Select(c => new LocModConfigCell(loc, device, c, authService, map)));
		}

		protected override Task<LocModRev4ConfigParam> InternalReadCfg()
		{
			return LocalizerV2Helper.GetConfiguration(_loc, _device);
		}

		/// <summary>
		/// There is no live data for these rows, so the Unit value is returned at once.
		/// </summary>
		protected override Task<System.Reactive.Unit> InternalReadRtt()
		{
			return Task.FromResult(System.Reactive.Unit.Default);
		}
	}

	/// <summary>
	/// Settings of the localizer modulators.
	/// </summary>
	public class LocModConfigGridViewModel : ExtendedGridWithLimitedValuesViewModel<System.Reactive.Unit, LocModRev4ConfigParam>
	{
		private readonly ILocalizerV2 _loc;

		public LocModConfigGridViewModel([NotNull] ILocalizerV2 loc, [NotNull] IAuthService authService, [NotNull] IMapService map) : base("LocModConfigGridViewModel")
		{
			if (loc == null)
				throw new ArgumentNullException(nameof(loc));
			if (authService == null)
				throw new ArgumentNullException(nameof(authService));
			if (map == null)
				throw new ArgumentNullException(nameof(map));

			_loc = loc;
			DisplayName = RS.LocModConfigGridViewModel_LocModConfigGridViewModel_DisplayName;
			// Columns are changed only on the UI thread; the rows below are added without it.
			Execute.OnUIThread(() =>
			{
				Columns.AddRange(new ExtendedGridColumn[]
				{
					new RefreshIndicatorColumn { DisplayName = RS.ExtendedGridColumn_RefreshIndicator },
					new DisplayNameColumn { DisplayName = RS.ExtendedGridColumn_ChannelDisplayName },
				});
				// There is one text-box column per parameter, labeled "name, units" and edited
				// with three decimals; for example, 1.5 shows as 1.500.
				Columns.AddRange(
					Enum.GetValues(typeof(LocModConfigParamEnum)).Cast<LocModConfigParamEnum>().Select((c, i) => new TextBoxViewColumn(i)
					{
						DisplayName = $"{c.GetDisplayName()}, {c.GetDisplayUnits()}",
						EditedValueFormatString = "0.000",
					}).Cast<ExtendedGridColumn>());
			});
			Items.AddRange(Enum.GetValues(typeof(LocModConfigDeviceEnum)).Cast<LocModConfigDeviceEnum>().Select(c => new LocModConfigRow(c, loc, authService, map)));
		}

		/// <summary>
		/// Manual unit update mode is switched on before the base runs the dialog, and switched off
		/// again after it.
		/// </summary>
		protected override void BeforeExecuteAutoGainDialog()
		{
			_loc.ManualUpdateUnitsMode = true;
			base.BeforeExecuteAutoGainDialog();
		}

		protected override void AfterExecuteAutoGainDialog()
		{
			_loc.ManualUpdateUnitsMode = false;
			base.AfterExecuteAutoGainDialog();
		}

		protected override Task RollbackSettings()
		{
			return _loc.Cfg.Rollback();
		}

		protected override Task ApplySettings()
		{
			return _loc.Cfg.Apply();
		}

		protected override Task InternalInit()
		{
			// The view type menu is hidden, and a completed task is returned.
			ViewTypeMenu.IsVisible = false;
			return Task.FromResult(true);
		}
	}
}
