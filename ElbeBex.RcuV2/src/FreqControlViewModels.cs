/*
 * Frequency-offset grids for the glide path and the localizer. Each view model builds three
 * columns on the UI thread and one row per channel or device enum value. Each row holds a single
 * limit cell at item index 0, matching LimitedValueColumn(0). Rows read configuration and
 * statistics from the beacon and return null statistics while the complex is not on. Rollback and
 * apply go to the beacon's Cfg. SBasicStats here is the LocModRev4 type, brought in by alias.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.Core;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgGlideV2;
using Net.Services.Drivers.CfgLocV2;
using Net.Services.Drivers.GlideModRev3;
using Net.Services.Drivers.LocModRev4;
using SBasicStats = Net.Services.Drivers.LocModRev4.SBasicStats;
using Net.Services.Rcu;
using Net.Services.Trace;

namespace ElbeBex.RcuV2.FreqControl
{
    /// <summary>
    /// The carrier frequency of a glide path modulator channel: its limits and measured values.
    /// Off the air there is nothing to measure.
    /// </summary>
    public class GlideFreqLimitCell : GlideModLimitCell
    {
        /// <summary>
        /// Kept so the override below can check the complex status.
        /// </summary>
        private readonly IGlideV2 _glide;

        public GlideFreqLimitCell(IGlideV2 glide, GlideModChannelEnum channel, IAuthService authService, IMapService map, TormenoTracer tracer)
            : base(glide, channel, GlideModParamEnum.Frequency, authService, map, tracer)
        {
            _glide = glide;
        }

        /// <summary>
        /// Manual reads refuse to run while the complex status is an error or not On, and throw
        /// InvalidOperationException with the offline message. The row's automatic read returns
        /// null in the same case instead.
        /// </summary>
        protected override Task<double> InternalManualGetRttValue()
        {
            if (_glide.ComplexStatus.Value.IsError || _glide.ComplexStatus.Value.Value.State != ComplexStateEnum.On)
                throw new InvalidOperationException(RS.GlideFreqLimitCell_InternalManualGetRttValue_Offline);
            return base.InternalManualGetRttValue();
        }
    }

    /// <summary>
    /// Grid row for one glide modulator channel, holding just the frequency limit cell.
    /// </summary>
    public class GlideFreqRow : ExtendedGridRow<SNarrPlusWideSimpleStat, GlideModRev3SNarrPlusWideBasicLimits>
    {
        private readonly GlideModChannelEnum _channel;
        private readonly IGlideV2 _glide;

        /// <summary>
        /// The row key is the enum name; the visible name comes from GlideV2Helper.
        /// </summary>
        public GlideFreqRow(GlideModChannelEnum channel, IGlideV2 glide, IAuthService authService, IMapService map, TormenoTracer trace) : base(channel.ToString())
        {
            _channel = channel;
            _glide = glide;
            DisplayName = GlideV2Helper.GetDisplayName(channel);
            Items.Add(new GlideFreqLimitCell(glide, channel, authService, map, trace));
        }

        protected override Task<GlideModRev3SNarrPlusWideBasicLimits> InternalReadCfg()
        {
            return GlideV2Helper.GetConfiguration(_glide, _channel);
        }

        /// <summary>
        /// A completed null task stands for no statistics while the complex is in error or not On;
        /// otherwise GlideV2Helper fetches the channel's statistics.
        /// </summary>
        protected override Task<SNarrPlusWideSimpleStat> InternalReadRtt()
        {
            if (_glide.ComplexStatus.Value.IsError || _glide.ComplexStatus.Value?.Value.State != ComplexStateEnum.On)
                return Task.FromResult<SNarrPlusWideSimpleStat>(null);
            return GlideV2Helper.GetStatistic(_glide, _channel);
        }
    }

    /// <summary>
    /// Carrier frequency offsets of the glide path's modulator channels.
    /// </summary>
    public class GlideFreqControlViewModel : ExtendedGridWithLimitedValuesViewModel<SNarrPlusWideSimpleStat, GlideModRev3SNarrPlusWideBasicLimits>
    {
        private readonly IGlideV2 _glide;

        /// <summary>
        /// glide, authService and map are null-checked here; trace is passed to each cell
        /// unchecked.
        /// </summary>
        public GlideFreqControlViewModel(IGlideV2 glide, IAuthService authService, IMapService map, TormenoTracer trace) : base("GlideFreqControlViewModel")
        {
            if (glide == null) throw new ArgumentNullException(nameof(glide));
            if (authService == null) throw new ArgumentNullException(nameof(authService));
            if (map == null) throw new ArgumentNullException(nameof(map));
            DisplayName = RS.FreqControlViewModel_FreqControlViewModel_DisplayName;
            _glide = glide;
            // Column setup runs on the UI dispatcher, while rows are added afterwards on the
            // calling thread.
            Execute.OnUIThread(() =>
            {
                Columns.AddRange(new ExtendedGridColumn[]
                {
                    new RefreshIndicatorColumn { DisplayName = RS.ExtendedGridColumn_RefreshIndicator },
                    new DisplayNameColumn { DisplayName = RS.FreqControlViewModel_FreqControlViewModel_ChannelColumn },
                    new LimitedValueColumn(0) { DisplayName = RS.FreqControlViewModel_FreqControlViewModel_FreqOffsetColumn, FormatString = GlideV2Helper.GetFormatString(GlideModParamEnum.Frequency) }
                });
            });
            // Adds one row per GlideModChannelEnum value.
            Items.AddRange(Enum.GetValues(typeof(GlideModChannelEnum)).Cast<GlideModChannelEnum>().Select(c => new GlideFreqRow(c, glide, authService, map, trace)));
        }

        /// <summary>
        /// Rollback and apply delegate to the glide beacon's Cfg object.
        /// </summary>
        protected override Task RollbackSettings() => _glide.Cfg.Rollback();

        protected override Task ApplySettings() => _glide.Cfg.Apply();

        /// <summary>
        /// Rows exist from the constructor on, so initialisation just completes.
        /// </summary>
        protected override Task InternalInit() => Task.FromResult(true);
    }

    /// <summary>
    /// The carrier frequency of a localizer modulator unit.
    /// </summary>
    public class LocFreqLimitCell : LocModLimitCell
    {
        /// <summary>
        /// Unlike the glide cell, this one has no offline check on manual reads; it only sets a
        /// fixed display name.
        /// </summary>
        public LocFreqLimitCell(ILocalizerV2 loc, LocModDeviceEnum device, IAuthService authService, IMapService map, TormenoTracer tracer)
            : base(loc, device, LocModParamEnum.Frequency, authService, map, tracer)
        {
            DisplayName = RS.LocFreqLimitCell_LocFreqLimitCell_DisplayName;
        }
    }

    /// <summary>
    /// Grid row for one localizer modulator device. It reads configuration and statistics straight
    /// from ILocalizerV2 rather than through a helper class.
    /// </summary>
    public class LocFreqRow : ExtendedGridRow<SBasicStats, LocModRev4SBasicLimits>
    {
        private readonly LocModDeviceEnum _device;
        private readonly ILocalizerV2 _loc;

        public LocFreqRow(LocModDeviceEnum device, ILocalizerV2 loc, IAuthService authService, IMapService map, TormenoTracer trace) : base(device.ToString())
        {
            _device = device;
            _loc = loc;
            DisplayName = device.GetDisplayName();
            Items.Add(new LocFreqLimitCell(loc, device, authService, map, trace));
        }

        protected override Task<LocModRev4SBasicLimits> InternalReadCfg()
        {
            return _loc.GetConfiguration(_device);
        }

        /// <summary>
        /// Follows the same offline rule as the glide row: statistics are null unless the complex
        /// status is free of error and On.
        /// </summary>
        protected override Task<SBasicStats> InternalReadRtt()
        {
            if (_loc.ComplexStatus.Value.IsError || _loc.ComplexStatus.Value?.Value.State != ComplexStateEnum.On)
                return Task.FromResult<SBasicStats>(null);
            return _loc.GetStatistic(_device);
        }
    }

    /// <summary>
    /// Carrier frequency offsets of the localizer's modulator units.
    /// </summary>
    public class LocFreqControlViewModel : ExtendedGridWithLimitedValuesViewModel<SBasicStats, LocModRev4SBasicLimits>
    {
        private readonly ILocalizerV2 _loc;

        /// <summary>
        /// loc, authService and map must be non-null; the column format string comes from
        /// LocModParamEnum.Frequency.
        /// </summary>
        public LocFreqControlViewModel(ILocalizerV2 loc, IAuthService authService, IMapService map, TormenoTracer trace) : base("LocFreqControlViewModel")
        {
            if (loc == null) throw new ArgumentNullException(nameof(loc));
            if (authService == null) throw new ArgumentNullException(nameof(authService));
            if (map == null) throw new ArgumentNullException(nameof(map));
            DisplayName = RS.FreqControlViewModel_FreqControlViewModel_DisplayName;
            _loc = loc;
            Execute.OnUIThread(() =>
            {
                Columns.AddRange(new ExtendedGridColumn[]
                {
                    new RefreshIndicatorColumn { DisplayName = RS.ExtendedGridColumn_RefreshIndicator },
                    new DisplayNameColumn { DisplayName = RS.FreqControlViewModel_FreqControlViewModel_ChannelColumn },
                    new LimitedValueColumn(0) { DisplayName = RS.FreqControlViewModel_FreqControlViewModel_FreqOffsetColumn, FormatString = LocModParamEnum.Frequency.GetFormatString() }
                });
            });
            // Adds one row per LocModDeviceEnum value.
            Items.AddRange(Enum.GetValues(typeof(LocModDeviceEnum)).Cast<LocModDeviceEnum>().Select(c => new LocFreqRow(c, loc, authService, map, trace)));
        }

        /// <summary>
        /// Both settings actions go to the localizer's Cfg object.
        /// </summary>
        protected override Task RollbackSettings() => _loc.Cfg.Rollback();

        protected override Task ApplySettings() => _loc.Cfg.Apply();

        protected override Task InternalInit() => Task.FromResult(true);
    }
}
