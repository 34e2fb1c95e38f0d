/*
 * Builds the glide modulation configuration grid. It has one row per configuration channel. Its
 * columns are a refresh indicator, the channel name, one text column per configuration parameter
 * and four fixed percentage columns. Columns are built on the UI thread, while rows are added
 * directly in the constructor. Around the auto-gain dialog the device is switched to manual unit
 * update mode, and rollback and apply are passed to the device's Cfg service.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers;
using Net.Services.Drivers.CfgGlideV2;
using ElbeBex.Core;

namespace ElbeBex.RcuV2
{
	public class GlideModConfigGridViewModel : ExtendedGridWithLimitedValuesViewModel<System.Reactive.Unit, GlideModRev3ChannelLevel>
	{
		private readonly IGlideV2 _glide;

		public GlideModConfigGridViewModel(IGlideV2 glide, IAuthService authService, IMapService map) : base("GlideModConfigGridViewModel")
		{
			if (glide == null)
				throw new ArgumentNullException(nameof(glide));
			if (authService == null)
				throw new ArgumentNullException(nameof(authService));
			if (map == null)
				throw new ArgumentNullException(nameof(map));

			_glide = glide;
			DisplayName = RS.GlideModConfigGridViewModel_GlideModConfigGridViewModel_DisplayName;

			// Column creation is marshalled to the UI thread through Caliburn's
			// Execute.OnUIThread.
			Execute.OnUIThread(() =>
			{
				this.Columns.AddRange(new ExtendedGridColumn[]
				{
					new RefreshIndicatorColumn()
					{
						DisplayName = RS.ExtendedGridColumn_RefreshIndicator,
					},
					new DisplayNameColumn()
					{
						DisplayName = RS.ExtendedGridColumn_ChannelDisplayName,
					},
				});
				// Index i follows the parameter enum's order. GlideModConfigRow uses the same
				// order to add one GlideModConfigCell per parameter, so column i lines up with
				// cell i.
				this.Columns.AddRange(
					Enum.GetValues(typeof(GlideModConfigParamEnum)).Cast<GlideModConfigParamEnum>().Select((c, i) => new TextBoxViewColumn(i)
					{
						DisplayName = $"{GlideV2Helper.GetDisplayName(c)}, {GlideV2Helper.GetDisplayUnits(c)}",
						EditedValueFormatString = "0.000",
					}).Cast<ExtendedGridColumn>());

				// nevValue is the number of parameter values, so the four fixed columns take the
				// next indexes. With five parameters they get 5, 6, 7 and 8, matching the four
				// cells GlideModConfigRow adds after its parameter cells.
				var nevValue = Enum.GetValues(typeof(GlideModConfigParamEnum)).Length;
				Columns.Add(new TextBoxViewColumn(nevValue)
				{
					DisplayName = "УК РГМ, %",
					EditedValueFormatString = "0.0",
				});
				Columns.Add(new TextBoxViewColumn(nevValue + 1)
				{
					DisplayName = "УК СГМ, %",
					EditedValueFormatString = "0.0",
				});
				Columns.Add(new TextBoxViewColumn(nevValue + 2)
				{
					DisplayName = "ШК РГМ, %",
					EditedValueFormatString = "0.0",
				});
				Columns.Add(new TextBoxViewColumn(nevValue + 3)
				{
					DisplayName = "ШК СГМ, %",
					EditedValueFormatString = "0.0",
				});
			});

			// Adds one row per configuration channel in enum order; the index i is unused.
			this.Items.AddRange(
				Enum.GetValues(typeof(GlideModConfigChannelEnum)).Cast<GlideModConfigChannelEnum>().Select((c, i) => new GlideModConfigRow(c, glide, authService, map)));
		}

		protected override void BeforeExecuteAutoGainDialog()
		{
			// Manual update mode is set before the base dialog logic runs and is cleared again in
			// AfterExecuteAutoGainDialog.
			_glide.ManualUpdateUnitsMode = true;
			base.BeforeExecuteAutoGainDialog();
		}

		protected override async Task RollbackSettings()
		{
			await _glide.Cfg.Rollback();
		}

		protected override async Task ApplySettings()
		{
			await _glide.Cfg.Apply();
		}

		protected override async void AfterExecuteAutoGainDialog()
		{
			_glide.ManualUpdateUnitsMode = false;
			base.AfterExecuteAutoGainDialog();
		}

		protected override Task InternalInit()
		{
			// Hides the view type menu, then returns an already completed task because there is
			// nothing to load.
			ViewTypeMenu.IsVisible = false;
			return Task.FromResult(true);
		}
	}
}
