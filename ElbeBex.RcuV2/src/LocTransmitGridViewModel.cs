/*
 * View model for the transmit-channels grid. It builds the columns on the UI thread. During
 * initialization it adds a row for each channel whose configuration marks it as transmitting. Its
 * overrides hook the base auto-gain dialog flow into the localizer. Manual update mode is switched
 * on before the dialog and off after it, and apply, rollback and statistic reset are mapped onto
 * the localizer's configuration and its active monitoring device.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgLocV2;
using Net.Services.Drivers.MonDevILSv3;
using NLog;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
    public class LocTransmitGridViewModel : ExtendedGridWithLimitedValuesViewModel<SNarrPlusWideFullStat, MonDevILSv3SChannelConfigurationFullNarrAndWideLoc>
    {
        private readonly ILocalizerV2 _localizer;        
        private readonly IAuthService _authService;
        private readonly Net.Services.IMapService _map;
        private readonly Net.Services.Trace.TormenoTracer _tormenoTracer;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        

        public LocTransmitGridViewModel([NotNull] ILocalizerV2 localizer, [NotNull] IAuthService authService, [NotNull] Net.Services.IMapService map, Net.Services.Trace.TormenoTracer tormenoTracer) : base("LocTransmitGridViewModel")
        {
            if (localizer == null)
                throw new ArgumentNullException(nameof(localizer));
            if (authService == null)
                throw new ArgumentNullException(nameof(authService));
            if (map == null)
                throw new ArgumentNullException(nameof(map));
            
            _localizer = localizer;            
            _authService = authService;
            _map = map;
            _tormenoTracer = tormenoTracer;

            DisplayName = RS.TransmitChannelsGridViewModel_TransmitChannels;

            // Execute.OnUIThread keeps every change to the bound Columns collection on the UI
            // thread, whichever thread runs the constructor.
            Execute.OnUIThread(() =>
            {
                Columns.AddRange(new ExtendedGridColumn[]
                {
                    new RefreshIndicatorColumn() { DisplayName = RS.ExtendedGridColumn_RefreshIndicator },
                    new DisplayNameColumn() { DisplayName = RS.ExtendedGridColumn_ChannelDisplayName },
                    new CheckBoxColumn(0) { DisplayName = RS.ExtendedGridColumn_Control }
                });
                // Limit columns take indices from 1 upward, one per LocTransmitChannelLimitParam
                // value, after the control checkbox at index 0. For example, seven limit
                // parameters would occupy indices 1 through 7.
                Columns.AddRange(Enum.GetValues(typeof(LocTransmitChannelLimitParam)).Cast<LocTransmitChannelLimitParam>().Select((v, i) =>
                    new LimitedValueColumn(i + 1) { DisplayName = $"{v.GetDisplayName()}, {v.GetDisplayUnits()}", FormatString = v.GetFormatString() }));
                // Gain columns start at index 8, so the limit columns must end by index 7. Edited
                // gains show as integers and viewed levels with two decimals.
                Columns.AddRange(Enum.GetValues(typeof(LocTransmitChannelParamGain)).Cast<LocTransmitChannelParamGain>().Select((v, i) =>
                    new TextBoxWithTextColumn(i + 8) { DisplayName = v.GetDisplayName(), EditedValueFormatString = "0", ViewedValueFormatString = "0.00" }));
            });
        }

        
        protected override void BeforeExecuteAutoGainDialog()
        {            
            // Manual update mode is set before the base dialog starts, so it covers the whole
            // auto-gain procedure.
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

        protected override async void AfterExecuteAutoGainDialog()
        {                        
            // Manual update mode is cleared before the base completes the dialog flow.
            _localizer.ManualUpdateUnitsMode = false;
            base.AfterExecuteAutoGainDialog();
        }

        protected override async Task ResetStatistic()
        {            
            await base.ResetStatistic();
            // The base reset finishes before the active monitoring device's statistics are reset.
            await _localizer.MonDev.Active.ResetStat(5);
        }        

        protected override async Task InternalInit()
        {            
            // Each channel's configuration is awaited in turn. Only channels with usage type
            // LocGlide500Transmitting get a row, so the grid can hold fewer rows than there are
            // channels.
            foreach (var ch in Enum.GetValues(typeof(ChannelNumberEnum)).Cast<ChannelNumberEnum>())
            {
                var config = await _localizer.GetConfiguration(ch);
                if (config.UsageType == MonDevILSv3EAntUsageTypeEnum.LocGlide500Transmitting)
                    Items.Add(new LocTransmitRow(ch, _localizer, _map, _authService, _tormenoTracer));
            }            
        }
    }
}
