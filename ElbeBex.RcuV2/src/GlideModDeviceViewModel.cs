/*
 * Builds a grid view model with one GlideModDeviceRow per GlideKitEnum value. Its columns are a
 * refresh indicator, a name column, a control check box, and one limited-value column per
 * GlideModDeviceParamEnum parameter. Column indexes tie each cell to its column: the check box
 * uses index 0, and the parameter columns use 1 onward in enum order. Rollback and apply are
 * delegated to the glide device's configuration object, and initialization has nothing to load.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgGlideV2;
using Net.Services.Drivers.GlideModRev3;
using Net.Services.Trace;
using ElbeBex.Core;

namespace ElbeBex.RcuV2
{
    public class GlideModDeviceViewModel : ExtendedGridWithLimitedValuesViewModel<SBasicStats, GlideModRev3SBasicLimits>
    {
        private readonly IGlideV2 _glide;

        public GlideModDeviceViewModel(IGlideV2 glide, IAuthService authService, IMapService map, TormenoTracer trace) : base("GlideModDeviceViewModel")
        {
            if (glide == null) throw new ArgumentNullException(nameof(glide));
            if (authService == null) throw new ArgumentNullException(nameof(authService));
            if (map == null) throw new ArgumentNullException(nameof(map));
            _glide = glide;
            DisplayName = RS.GlideModDeviceViewModel_GlideModDeviceViewModel_DisplayName;
            // Columns are added through Caliburn.Micro's Execute.OnUIThread so the column
            // collection is changed on the UI thread.
            Execute.OnUIThread(() =>
            {
                Columns.AddRange(new ExtendedGridColumn[]
                {
                    new RefreshIndicatorColumn{DisplayName = RS.ExtendedGridColumn_RefreshIndicator},
                    new DisplayNameColumn{DisplayName = RS.GlideModDeviceViewModel_GlideModDeviceViewModel_DisplayNameColumn},
                    new CheckBoxColumn(0){DisplayName = RS.ExtendedGridColumn_Control},
                });
                // Each parameter column's index is its enum position plus one; for example, the
                // first parameter gets index 1 and the second gets 2. Its header combines the
                // parameter's display name and units, as in "Name, Units".
                Columns.AddRange(Enum.GetValues(typeof(GlideModDeviceParamEnum)).Cast<GlideModDeviceParamEnum>().Select((c, i) => new LimitedValueColumn(i+1)
                {
                    DisplayName = $"{c.GetDisplayName()}, {c.GetDisplayUnits()}",
                    FormatString = c.GetFormatString(),
                }));
            });

            // Every row receives the same glide device and services, so all kits share one
            // configuration object for apply and rollback.
            Items.AddRange(Enum.GetValues(typeof(GlideKitEnum)).Cast<GlideKitEnum>().Select(c => new GlideModDeviceRow(c, glide, authService, map, trace)));
        }

        protected override Task InternalInit()
        {
            // Returns an already-completed task because there is nothing to initialize.
            return Task.FromResult(true);
        }

        protected override async Task RollbackSettings()
        {
            await _glide.Cfg.Rollback();
        }

        protected override async Task ApplySettings()
        {
            await _glide.Cfg.Apply();
        }
    }
}
