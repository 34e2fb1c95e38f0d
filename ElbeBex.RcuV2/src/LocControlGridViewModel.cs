/*
 * Builds the grid of localizer receive channels. On the UI thread the constructor adds columns for
 * the refresh indicator, the name and the control checkbox, one limited-value column per
 * LocControlChannelLimitParam value, and a single gain column. InternalInit adds a LocControlRow
 * for each EAdditionalyAntEnum channel configured for signal receive. Apply and rollback go to the
 * localizer's Cfg. Around the auto-gain dialog the localizer is switched into manual units-update
 * mode and then back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgLocV2;
using Net.Services.Drivers.MonDevILSv3;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Таблица управления каналами
    /// </summary>
    public class LocControlGridViewModel : ExtendedGridWithLimitedValuesViewModel<SSimpleStats, MonDevILSv3SChannelConfigurationBasicSingle>
    {
        private readonly ILocalizerV2 _localizer;
        private readonly IAuthService _authService;
        private readonly Net.Services.IMapService _map;
        /// <summary>
        /// Not null-checked; passed unchanged to each LocControlRow.
        /// </summary>
        private readonly TormenoTracer _tormenoTracer;

        public LocControlGridViewModel([NotNull] ILocalizerV2 localizer, [NotNull] IAuthService authService, [NotNull] Net.Services.IMapService map, TormenoTracer tormenoTracer) : base("LocControlGridViewModel")
        {
            if (localizer == null) throw new ArgumentNullException(nameof(localizer));
            if (authService == null) throw new ArgumentNullException(nameof(authService));
            if (map == null) throw new ArgumentNullException(nameof(map));
            _localizer = localizer;
            _authService = authService;
            _map = map;
            _tormenoTracer = tormenoTracer;
            DisplayName = RS.ControlChannelsViewModel_DisplayName;
            Execute.OnUIThread(() =>
            {
                Columns.AddRange(new ExtendedGridColumn[]
                {
                    new RefreshIndicatorColumn{DisplayName =RS.ExtendedGridColumn_RefreshIndicator},
                    new DisplayNameColumn{DisplayName = RS.ExtendedGridColumn_ChannelDisplayName},
                    new CheckBoxColumn(0){DisplayName = RS.ExtendedGridColumn_Control}
                });
                // Limit columns are numbered from 1, matching the limit cells that LocControlRow
                // adds after its control cell.
                Columns.AddRange(((LocControlChannelLimitParam[]) Enum.GetValues(typeof(LocControlChannelLimitParam))).Select((v,i)=> new LimitedValueColumn(i+1)
                {
                    DisplayName = v.GetDisplayName() + ", " + v.GetDisplayUnits(),
                    FormatString = v.GetFormatString()
                }));
                // Column 4 lines up with the row's single gain cell only while exactly three limit
                // parameters come before it.
                Columns.Add(new TextBoxWithTextColumn(4){DisplayName = RS.LocControlGridViewModel_LocControlGridViewModel_Gain, EditedValueFormatString = "0", ViewedValueFormatString = "0.00"});
            });
        }

        protected override void BeforeExecuteAutoGainDialog()
        {
            // The flag is set before the base hook runs, so it is already on for the rest of the
            // dialog's pre-execution steps.
            _localizer.ManualUpdateUnitsMode = true;
            base.BeforeExecuteAutoGainDialog();
        }

        protected override async Task RollbackSettings()
        {
            await _localizer.Cfg.Rollback();
        }

        protected override async Task ApplySettings()
        {
            await _localizer.Cfg.Apply();
        }

        protected override void AfterExecuteAutoGainDialog()
        {
            // Cleared before the base hook, reversing the order used in
            // BeforeExecuteAutoGainDialog.
            _localizer.ManualUpdateUnitsMode = false;
            base.AfterExecuteAutoGainDialog();
        }

        protected override async Task InternalInit()
        {
            foreach (var ch in ((EAdditionalyAntEnum[]) Enum.GetValues(typeof(EAdditionalyAntEnum))))
            {                
                // Configurations are awaited one at a time; an exception here stops the loop, so
                // later channels get no rows.
                var cfg = await _localizer.GetConfiguration(ch);
                // Only SignalReceive channels are listed.
                if (cfg.UsageType == MonDevILSv3EAntUsageTypeEnum.SignalReceive)
                {
                    Items.Add(new LocControlRow(ch, _localizer, _map, _authService, _tormenoTracer));
                }
            }
        }
    }
}
