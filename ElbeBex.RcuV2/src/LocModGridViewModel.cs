/*
 * Shows a settings grid for four LocMod device rows: Modulator, Suppressor, Puncher and PlcHead.
 * It has fixed refresh, name and control columns, followed by one limited-value column per
 * LocModParamEnum value. The constructor checks loc, authService and map, keeps the localizer, and
 * fills the columns and rows on the UI thread. Around the auto-gain dialog, the localizer is
 * switched into manual unit-update mode and switched back afterwards. Applying or rolling back
 * settings is forwarded to the localizer's Cfg object.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgLocV2;
using Net.Services.Drivers.LocModRev4;
using Net.Services.Trace;
using ElbeBex.Core;

namespace ElbeBex.RcuV2
{

    public class LocModGridViewModel : ExtendedGridWithLimitedValuesViewModel<SBasicStats, LocModRev4SBasicLimits>
    {
        private readonly ILocalizerV2 _loc;

        public LocModGridViewModel(ILocalizerV2 loc, IAuthService authService, IMapService map, TormenoTracer tormenoTracer)
            : base("LocModGridViewModel")
        {
            if (loc == null)
            {
                throw new ArgumentNullException("loc");
            }
            if (authService == null)
            {
                throw new ArgumentNullException("authService");
            }
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }
            _loc = loc;

            DisplayName = RS.ModGridViewModel_ModulatorGridViewModel_DisplayName;

            // Caliburn's Execute.OnUIThread runs this block on the UI dispatcher, so Columns and
            // Items are filled on the UI thread.
            Execute.OnUIThread(() =>
            {
                Columns.AddRange(new ExtendedGridColumn[]
                {
                    new RefreshIndicatorColumn(){DisplayName = RS.ExtendedGridColumn_RefreshIndicator},
                    new DisplayNameColumn(){DisplayName = RS.ExtendedGridColumn_ChannelDisplayName},
                    new CheckBoxColumn(0){DisplayName = RS.ExtendedGridColumn_Control},
                });
                // Parameter columns start at index 1 because index 0 belongs to the control
                // checkbox column, so the first enum value maps to 1, the second to 2, and so on;
                // each header reads "name, units".
                Columns.AddRange(Enum.GetValues(typeof(LocModParamEnum)).Cast<LocModParamEnum>().Select((c, i) => new LimitedValueColumn(i + 1)
                {
                    DisplayName = string.Format("{0}, {1}", c.GetDisplayName(), c.GetDisplayUnits()),
                    FormatString = c.GetFormatString()
                }));


                // Each row receives the same services the grid was built with, and the rows appear
                // in the order listed here.
                Items.AddRange(new LocModRow[]
                {
                    new LocModRow(LocModDeviceEnum.Modulator, loc, authService, map, tormenoTracer),
                    new LocModRow(LocModDeviceEnum.Suppressor, loc, authService, map, tormenoTracer),
                    new LocModRow(LocModDeviceEnum.Puncher, loc, authService, map, tormenoTracer),
                    new LocModRow(LocModDeviceEnum.PlcHead, loc, authService, map, tormenoTracer),
                });

            });

        }

        protected override void BeforeExecuteAutoGainDialog()
        {
            // The mode is switched on before the base hook runs, so it is already active when the
            // dialog starts.
            _loc.ManualUpdateUnitsMode = true;
            base.BeforeExecuteAutoGainDialog();
        }

        protected override async Task RollbackSettings()
        {
            await _loc.Cfg.Rollback();
        }

        protected override async Task ApplySettings()
        {
            await _loc.Cfg.Apply();
        }

        protected override void AfterExecuteAutoGainDialog()
        {
            // Cleared before the base hook, which mirrors the order used in
            // BeforeExecuteAutoGainDialog.
            _loc.ManualUpdateUnitsMode = false;
            base.AfterExecuteAutoGainDialog();
        }

        protected override Task InternalInit()
        {
            // Nothing needs loading here, so an already completed task is returned.
            return Task.FromResult(true);
        }
    }
}
