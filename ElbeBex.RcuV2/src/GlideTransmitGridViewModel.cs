/*
 * Builds the grid of glide transmit channels. The constructor checks its dependencies, then on the
 * UI thread adds three fixed columns, one limited-value column per GlideTransmitLimitParamEnum
 * value and one text-box column per GlideTransmitGainParam value. InternalInit reads each
 * channel's configuration and adds a GlideTransmitRow only for channels used for signal transmit.
 * ApplySettings and RollbackSettings both go to the device's Cfg object, so the rows' edits are
 * committed or discarded for the device as a whole.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Caliburn.Micro;
using NLog;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgGlideV2;
using Net.Services.Drivers.MonDevILSv3;
using Net.Services.Trace;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.Core;

namespace ElbeBex.RcuV2
{
    public class GlideTransmitGridViewModel : ExtendedGridWithLimitedValuesViewModel<SNarrPlusWideSimpleStat, MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide>
    {
        private readonly IGlideV2 _glide;
        private readonly IAuthService _authService;
        private readonly Net.Services.IMapService _map;
        /// <summary>
        /// Not null-checked; passed as-is to every row, which may therefore receive null.
        /// </summary>
        private readonly TormenoTracer _tormenoTracer;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public GlideTransmitGridViewModel([NotNull] IGlideV2 glide, [NotNull] IAuthService authService, [NotNull] Net.Services.IMapService map, TormenoTracer tormenoTracer) : base("GlideTransmitGridViewModel")
        {
            if (glide == null) throw new ArgumentNullException(nameof(glide));
            if (authService == null) throw new ArgumentNullException(nameof(authService));
            if (map == null) throw new ArgumentNullException(nameof(map));
            _glide = glide;
            _authService = authService;
            _map = map;
            _tormenoTracer = tormenoTracer;
            DisplayName = RS.TransmitChannelsGridViewModel_TransmitChannels;
            // Columns are filled through Caliburn.Micro's Execute.OnUIThread, so the grid's column
            // collection is changed on the UI thread even if the constructor runs elsewhere.
            Execute.OnUIThread(() =>
            {
                // Column numbers follow the order in which GlideTransmitRow adds its cells: 0 for
                // the control cell, 1 onward for limit cells, 7 onward for gain cells.
                Columns.AddRange(new ExtendedGridColumn[]
                {
                    new RefreshIndicatorColumn{DisplayName =RS.ExtendedGridColumn_RefreshIndicator},
                    new DisplayNameColumn{DisplayName = RS.ExtendedGridColumn_ChannelDisplayName},
                    new CheckBoxColumn(0){DisplayName = RS.ExtendedGridColumn_Control}
                });
                Columns.AddRange(((GlideTransmitLimitParamEnum[]) Enum.GetValues(typeof(GlideTransmitLimitParamEnum))).Select((v, i) => new LimitedValueColumn(i + 1)
                {
                    DisplayName = v.GetDisplayName() + ", " + v.GetDisplayUnits(),
                    FormatString = v.GetFormatString()
                }));
                // The gain offset is fixed at 7 whatever the number of limit parameters, so it
                // lines up with the row's gain cells only while GlideTransmitLimitParamEnum has
                // six values.
                Columns.AddRange(((GlideTransmitGainParam[]) Enum.GetValues(typeof(GlideTransmitGainParam))).Select((v, i) => new TextBoxWithTextColumn(i + 7)
                {
                    DisplayName = v.GetDisplayName(),
                    EditedValueFormatString = "0",
                    ViewedValueFormatString = "0.0"
                }));
            });
        }

        protected override async Task InternalInit()
        {
            foreach (var ch in ((GlideTransmitChannelEnum[]) Enum.GetValues(typeof(GlideTransmitChannelEnum))))
            {
                // Channels are read one after another; if any GetConfiguration call throws, no
                // rows are added for the channels after it.
                var cfg = await _glide.GetConfiguration(ch);
                // Channels whose usage type is anything other than SignalTransmit get no row.
                if (cfg.UsageType == MonDevILSv3EAntUsageTypeEnum.SignalTransmit)
                {
                    Items.Add(new GlideTransmitRow(ch, _glide, _map, _authService, _tormenoTracer));
                }
            }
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
