/*
 * Builds a grid with one row per GlideModChannelEnum member and columns for refresh state, name, a
 * control checkbox and one limit column per GlideModParamEnum member. Column definitions are added
 * on the UI thread, while the rows are created directly in the constructor. Apply and rollback of
 * edited settings go to the device configuration. The auto-gain dialog is bracketed by turning the
 * device's ManualUpdateUnitsMode on before it and off after it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgGlideV2;
using Net.Services.Drivers.GlideModRev3;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
    public class GlideModGridViewModel : ExtendedGridWithLimitedValuesViewModel<SNarrPlusWideSimpleStat, GlideModRev3SNarrPlusWideBasicLimits>
    {
        private readonly IGlideV2 _glide;

        public GlideModGridViewModel(IGlideV2 glide, IAuthService authService, IMapService map, TormenoTracer trace)
            : base("GlideModGridViewModel")
        {
            if (glide == null)
            {
                throw new ArgumentNullException("glide");
            }

            if (authService == null)
            {
                throw new ArgumentNullException("authService");
            }

            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            DisplayName = RS.ModGridViewModel_ModulatorGridViewModel_DisplayName;
            _glide = glide;
            // Column creation is handed to the UI thread through Execute.OnUIThread; the rows
            // below are added on the calling thread.
            Execute.OnUIThread(() =>
            {
                Columns.AddRange(new ExtendedGridColumn[]{
               new RefreshIndicatorColumn { DisplayName = RS.ExtendedGridColumn_RefreshIndicator},
               new DisplayNameColumn { DisplayName = RS.ExtendedGridColumn_ChannelDisplayName},
               new CheckBoxColumn(0) { DisplayName = RS.ExtendedGridColumn_Control}});
                // Column indexes start at 1 because index 0 belongs to the checkbox column, e.g.
                // the third parameter gets index 3, and each header reads "name, units".
                var columns = Enum.GetValues(typeof(GlideModParamEnum))
                    .Cast<GlideModParamEnum>()
                    .Select((c, i) => new LimitedValueColumn(i + 1)
                {
                    DisplayName = string.Format("{0}, {1}", GlideV2Helper.GetDisplayName(c), GlideV2Helper.GetDisplayUnits(c)),
                    FormatString = GlideV2Helper.GetFormatString(c)
                })
                .ToArray();
                Columns.AddRange(columns);
            });

            // Each row shares the same device, auth, map and tracer instances and differs only by
            // channel.
            Items.AddRange(
                Enum.GetValues(typeof(GlideModChannelEnum))
                .Cast<GlideModChannelEnum>()
                .Select(c => new GlideModRow(c, glide, authService, map, trace)));
        }

        protected override void BeforeExecuteAutoGainDialog()
        {
            // Set before the base dialog logic runs and cleared again in
            // AfterExecuteAutoGainDialog.
            _glide.ManualUpdateUnitsMode = true;

            base.BeforeExecuteAutoGainDialog();
        }

        protected override async Task RollbackSettings()
        {
            await this._glide.Cfg.Rollback();
        }

        protected override async Task ApplySettings()
        {
            await this._glide.Cfg.Apply();
        }

        protected override void AfterExecuteAutoGainDialog()
        {
            _glide.ManualUpdateUnitsMode = false;
            base.AfterExecuteAutoGainDialog();
        }

        [SuppressMessage("ReSharper", "ArgumentsStyleLiteral")]
        protected override Task InternalInit()
        {
            // There is nothing to load, so an already completed task is returned.
            return Task.FromResult<bool>(true);
        }
    }
}
