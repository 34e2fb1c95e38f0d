/*
 * Builds the FFM monitor-channel grid. The view model adds one row per EChannelEnum value. Each
 * row holds a control checkbox cell followed by one limit cell per FfmChannelsParamEnum value.
 * Columns are created on the UI thread, with item indexes that match this cell order. Rows read
 * channel configuration and statistics through FfmBeaconHelper, and skip statistics while the FFM
 * complex is not on.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit.Configuration;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.FFMRev2;
using Net.Services.Rcu;
using Net.Services.Trace;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// One monitor channel of the FFM: alarm control and the limits of its parameters.
    /// </summary>
    public class FfmChannelsRow : ExtendedGridRow<SBasicStats, SChannelConfigurationBasicSingle>
    {
        private readonly EChannelEnum _channel;
        private readonly IFfmBeacon _ffm;

        /// <summary>
        /// Cell order is fixed: the control cell sits at item index 0 and the limit cells follow in
        /// enum order from index 1. The view model's CheckBoxColumn(0) and LimitedValueColumn(i +
        /// 1) rely on this order. Only ffm is null-checked here; the other services are passed on
        /// to the cells as given.
        /// </summary>
        public FfmChannelsRow(EChannelEnum channel, [NotNull] IFfmBeacon ffm, [NotNull] IAuthService authService, [NotNull] IMapService map, TormenoTracer trace) : base(channel.ToString())
        {
            if (ffm == null) throw new ArgumentNullException(nameof(ffm));
            _channel = channel;
            _ffm = ffm;
            DisplayName = FfmBeaconHelper.GetDisplayName(channel);
            Items.Add(new FfmChannelsControlCell(ffm, channel, authService, map));
            Items.AddRange(Enum.GetValues(typeof(FfmChannelsParamEnum)).Cast<FfmChannelsParamEnum>().Select(c => new FfmChannelsLimitCell(ffm, channel, c, authService, map, trace)));
        }

        protected override Task<SChannelConfigurationBasicSingle> InternalReadCfg()
        {
            return FfmBeaconHelper.GetConfiguration(_ffm, _channel);
        }

        protected override Task<SBasicStats> InternalReadRtt()
        {
            // While the complex status is an error, or its state is anything but On, the row
            // yields a completed null result instead of querying the device.
            if (_ffm.ComplexStatus.Value.IsError || _ffm.ComplexStatus.Value?.Value.State != ComplexStateEnum.On)
                return Task.FromResult<SBasicStats>(null);
            return FfmBeaconHelper.GetStatistic(_ffm, _channel);
        }
    }

    /// <summary>
    /// The FFM's monitor channels with their limits.
    /// </summary>
    public class FfmChannelsViewModel : ExtendedGridWithLimitedValuesViewModel<SBasicStats, SChannelConfigurationBasicSingle>
    {
        public FfmChannelsViewModel([NotNull] IFfmBeacon ffm, [NotNull] IAuthService authService, [NotNull] IMapService map, TormenoTracer trace) : base("FfmChannelsViewModel")
        {
            if (ffm == null) throw new ArgumentNullException(nameof(ffm));
            if (authService == null) throw new ArgumentNullException(nameof(authService));
            if (map == null) throw new ArgumentNullException(nameof(map));
            DisplayName = RS.FfmChannelsViewModel_FfmChannelsViewModel_DisplayName;
            // Columns are added through the UI dispatcher, while the rows below are added on the
            // constructing thread.
            Execute.OnUIThread(() =>
            {
                Columns.AddRange(new ExtendedGridColumn[]
                {
                    new RefreshIndicatorColumn { DisplayName = RS.ExtendedGridColumn_RefreshIndicator },
                    new DisplayNameColumn { DisplayName = RS.ExtendedGridColumn_ChannelDisplayName },
                    new CheckBoxColumn(0) { DisplayName = RS.ExtendedGridColumn_Control }
                });
                Columns.AddRange(Enum.GetValues(typeof(FfmChannelsParamEnum)).Cast<FfmChannelsParamEnum>().Select((c, i) => new LimitedValueColumn(i + 1)
                {
                    DisplayName = FfmBeaconHelper.GetDisplayName(c),
                    FormatString = c.GetFormatString()
                }));
            });
            // Adds one row per EChannelEnum value, all sharing the same beacon and services.
            Items.AddRange(Enum.GetValues(typeof(EChannelEnum)).Cast<EChannelEnum>().Select(c => new FfmChannelsRow(c, ffm, authService, map, trace)));
        }

        /// <summary>
        /// The FFM takes its limits when they are written: there is nothing to roll back or apply.
        /// </summary>
        protected override Task RollbackSettings() => Task.CompletedTask;

        protected override Task ApplySettings() => Task.CompletedTask;

        /// <summary>
        /// All rows are created in the constructor, so initialisation has nothing more to do and
        /// just completes.
        /// </summary>
        protected override Task InternalInit() => Task.FromResult(true);
    }

    /// <summary>
    /// Settings profile named FfmConfigViewModelProfile that carries a single IsVisible flag;
    /// InternalValidate adds no checks.
    /// </summary>
    public class FfmConfigViewModelProfile : ExtendedConfig
    {
        public FfmConfigViewModelProfile() : base("FfmConfigViewModelProfile") { }

        public bool IsVisible { get; set; }

        public override void InternalValidate()
        {
        }
    }
}
