/*
 * Builds the transmit grid for a DME device, with fixed columns plus one value column per transmit
 * parameter, and one row each for Kit1 and Kit2. A sampler periodically reads Kit1 runtime
 * statistics and marks each parameter column available or not, depending on whether that statistic
 * is enabled. The same update runs once at init. Applying or rolling back the grid's settings
 * delegates to Apply and Rollback on the device configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.CDMEv21;
using Net.Services.CfgDmeV21;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
    public class DmeV21TransmitViewModel : ExtendedGridWithLimitedValuesViewModel<TransmitterStat, CDMEv21TransmitterBound>
    {
        [NotNull]
        private readonly IDmeV2M1 _dme;
        [NotNull]
        private readonly IMapService _map;
        [NotNull]
        private readonly IAuthService _authService;


        private readonly CallbackSampler<Unit> _columnUpdater;
        /// <summary>
        /// Holds one column per DmeV21TransmitParam, indexed by the enum's integer value. It is
        /// filled on the UI thread inside the constructor.
        /// </summary>
        private LimitedValueColumn[] _powColumns;


        public DmeV21TransmitViewModel([NotNull] IDmeV2M1 dme, [NotNull] IMapService map, [NotNull] IAuthService authService, TormenoTracer trace)
            : base("DmeV21TransmitViewModel")
        {
            if (dme == null) throw new ArgumentNullException(nameof(dme));
            if (map == null) throw new ArgumentNullException(nameof(map));
            if (authService == null) throw new ArgumentNullException(nameof(authService));

            _dme = dme;
            _map = map;
            _authService = authService;
            DisplayName = RS.DmeV21TransmitViewModel_DmeV21TransmitViewModel_DisplayName;

            Execute.OnUIThread(() =>
            {
                // The control checkbox column gets index 0 and each parameter column gets i+1.
                // This is the same order in which DmeV21TransmitRow adds its control cell first
                // and then one cell per parameter.
                Columns.AddRange(new ExtendedGridColumn[] {
                    new RefreshIndicatorColumn { DisplayName = RS.ExtendedGridColumn_RefreshIndicator },
                   new DisplayNameColumn
                   {
                       DisplayName = RS.DmeV21TransmitViewModel_DmeV21TransmitViewModel_Kit
                   },
                   new CheckBoxColumn(0) { DisplayName = RS.ExtendedGridColumn_Control } });
                _powColumns = Enum.GetValues(typeof(DmeV21TransmitParam))
                    .Cast<DmeV21TransmitParam>()
                    .Select((v, i) => new LimitedValueColumn(i + 1)
                    {
                        DisplayName = DmeV2M1Helper.GetDisplayName(v) + (DmeV2M1Helper.GetDisplayUnits(v).IsNullOrWhiteSpace() ? string.Empty : ", " + DmeV2M1Helper.GetDisplayUnits(v)),
                        FormatString = DmeV2M1Helper.GetFormatString(v)
                    }).ToArray();

                Columns.AddRange(_powColumns);
            });
            Items.Add(new DmeV21TransmitRow(DmeV21KitEnum.Kit1, _dme, _map, _authService, trace));
            Items.Add(new DmeV21TransmitRow(DmeV21KitEnum.Kit2, _dme, _map, _authService, trace));
            // Runs the column update through a sampler built with 1 second and 3 second time
            // spans. The subscription is bound to CloseWindowCancel, and its results and errors
            // are discarded.
            _columnUpdater = new CallbackSampler<Unit>(TimeSpan.FromMilliseconds(1000), TimeSpan.FromSeconds(3), UpdateColumnsDisplayNamesAndVisibility); 
            _columnUpdater.Subscribe(_ => { }, _ => { }, CloseWindowCancel.Token);

        }

        /// <summary>
        /// Only Kit1 statistics are read, so column availability follows Kit1 for both rows. Each
        /// column is found by casting the parameter to int. This relies on the enum values running
        /// 0 to n-1 in declaration order, matching the Select index used to build _powColumns.
        /// </summary>
        private async Task<Unit> UpdateColumnsDisplayNamesAndVisibility()
        {
            try
            {
                var val = await DmeV2M1Helper.GetTransmitRtt(_dme, DmeV21KitEnum.Kit1);
                foreach (var i in Enum.GetValues(typeof(DmeV21TransmitParam)).Cast<DmeV21TransmitParam>())
                {
                    // IsAvailable is set on the UI thread, one parameter at a time.
                    await Execute.OnUIThreadAsync(() =>
                        _powColumns[(int)i].IsAvailable =
                            DmeV2M1Helper.GetStatistic(val, i).IsEnabled);

                }
            }
            catch (Exception)
            {
            } 
            
            return Unit.Default;
        }
        
        public override void Dispose()
        {
            // The sampler is disposed before the base class cleanup runs.
            _columnUpdater?.Dispose();
            base.Dispose();
        }

        protected override Task InternalInit()
        {
            return UpdateColumnsDisplayNamesAndVisibility();
        }

        protected override async Task RollbackSettings()
        {
            await _dme.Cfg.Rollback();
        }

        protected override async Task ApplySettings()
        {
            await _dme.Cfg.Apply();
        }
    }
}
