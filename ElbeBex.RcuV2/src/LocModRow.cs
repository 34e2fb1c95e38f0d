/*
 * Builds one grid row for a single localizer module device and feeds its base row with data read
 * through the localizer. The row holds a control cell followed by one limit cell per
 * LocModParamEnum value. Statistics are read only while the complex status reports no error and an
 * Ok state; in any other state the read yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Net.Services.Beacons;
using Net.Services.Drivers.LocModRev4;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
    public class LocModRow : ExtendedGridRow<SBasicStats, Net.Services.Drivers.CfgLocV2.LocModRev4SBasicLimits>
    {
        private readonly LocModDeviceEnum _device;        
        private readonly ILocalizerV2 _loc;

        public LocModRow(LocModDeviceEnum device, [NotNull] ILocalizerV2 loc, [NotNull] IAuthService authService, [NotNull] Net.Services.IMapService map, Net.Services.Trace.TormenoTracer trace) : base(device.ToString())
        {
            if (loc == null)
                throw new ArgumentNullException(nameof(loc));
            if (authService == null)
                throw new ArgumentNullException(nameof(authService));
            if (map == null)
                throw new ArgumentNullException(nameof(map));

            _device = device;
            _loc = loc;

            DisplayName = device.GetDisplayName();
            
            Items.Add(new LocModControlCell(loc, device, authService, map));
            // Enum.GetValues returns values in ascending numeric order, so the limit cells follow
            // that order after the control cell at index 0.
            Items.AddRange(Enum.GetValues(typeof(LocModParamEnum)).Cast<LocModParamEnum>().Select(c=>new LocModLimitCell(loc, device, c, authService, map, trace)));                       
        }
        
        protected override Task<Net.Services.Drivers.CfgLocV2.LocModRev4SBasicLimits> InternalReadCfg()
        {
            return _loc.GetConfiguration(_device);
        }

        protected override Task<SBasicStats> InternalReadRtt()
        {
            if (!_loc.ComplexStatus.Value.IsError && _loc.ComplexStatus.Value?.Value.State == Net.Services.Rcu.ComplexStateEnum.Ok)
                return _loc.GetStatistic(_device);

            // A completed null task keeps the awaitable contract without querying the device.
            return Task.FromResult<SBasicStats>(null);
        }
    }
}
