/*
 * A grid view model that shows impulse settings for the two DME kits Aru1 and Aru2, with one row
 * per kit. The columns are a refresh indicator, the kit name, a control check box at index 0, and
 * then one limited-value column per impulse parameter at indices 1 and up. These indices match the
 * cell order each row creates. Rollback and apply pass straight to the device configuration, and
 * the base class decides when to call them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.Core;
using Net.Services.Beacons;
using Net.Services.Trace;
using ElbeBex.RcuV2.Annotations;
using Net.Services;
using Net.Services.CDMEv21;
using Net.Services.CfgDmeV21;

namespace ElbeBex.RcuV2
{
    public class DmeV21ImpulseViewModel : ExtendedGridWithLimitedValuesViewModel<ImpulseStat, CDMEv21ModulatorBound>
    {
        [NotNull]
        private readonly IDmeV2M1 _dme;

        [NotNull]
        private readonly IMapService _map;

        [NotNull]
        private readonly IAuthService _authService;

        public DmeV21ImpulseViewModel([NotNull] IDmeV2M1 dme, [NotNull] IMapService map, [NotNull] IAuthService authService, TormenoTracer tracer)
            : base("DmeV21ImpulseViewModel")
        {
            if (dme == null)
            {
                throw new ArgumentNullException(nameof(dme));
            }

            if (map == null)
            {
                throw new ArgumentNullException(nameof(map));
            }

            if (authService == null)
            {
                throw new ArgumentNullException(nameof(authService));
            }

            _dme = dme;
            _map = map;
            _authService = authService;

            DisplayName = RS.DmeV21ImpulseViewModel_DmeV21ImpulseViewModel_DisplayName;

            // The column collection is filled through Execute.OnUIThread, which runs the setup on
            // the UI thread.
            Execute.OnUIThread(() =>
            {
                Columns.AddRange(new ExtendedGridColumn[]
                {
                    new RefreshIndicatorColumn {DisplayName = RS.ExtendedGridColumn_RefreshIndicator},
                    new DisplayNameColumn {DisplayName = RS.DmeV21ImpulseViewModel_DmeV21ImpulseViewModel_Kit},
                    new CheckBoxColumn(0) {DisplayName = RS.ExtendedGridColumn_Control}
                });
                // Select's index gives each parameter column i + 1. For example, the third enum
                // value gets column 3, and the row cell at position 3 is the cell for that same
                // parameter.
                Columns.AddRange(Enum.GetValues(typeof(DmeV21ImpulseParam)).Cast<DmeV21ImpulseParam>().Select((v, i) =>
                    new LimitedValueColumn(i + 1)
                    {
                        DisplayName = DmeV2M1Helper.GetDisplayName(v) + ", " + DmeV2M1Helper.GetDisplayUnits(v),
                        FormatString = DmeV2M1Helper.GetFormatString(v)
                    }));
            });
            
            // Both rows share the same device, map, authentication service and tracer, and differ
            // only in the kit they address.
            base.Items.Add(new DmeV2ImpulseRow(DmeV21KitEnum.Aru1, _dme, _map, _authService, tracer));
            base.Items.Add(new DmeV2ImpulseRow(DmeV21KitEnum.Aru2, _dme, _map, _authService, tracer));
        }

        protected override Task InternalInit()
        {
            // There is no extra setup, so an already completed task is returned.
            return Task.FromResult(true);
        }

        protected override async Task RollbackSettings()
        {
            await _dme.Cfg.Rollback().ConfigureAwait(true);
        }

        protected override async Task ApplySettings()
        {
            await _dme.Cfg.Apply().ConfigureAwait(true);
        }
    }
}
