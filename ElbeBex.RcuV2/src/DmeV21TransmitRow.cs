/*
 * Represents one DME kit as a grid row. The row holds a control cell for switching all its alarms,
 * followed by one cell per transmit parameter in DmeV21TransmitParam enum order. It reads the
 * configuration and runtime statistics for that kit through the helper and uses the kit name as
 * its identifier.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.CDMEv21;
using Net.Services.CfgDmeV21;
using Net.Services.Rcu;
using Net.Services.Trace;
using ElbeBex.Core;

namespace ElbeBex.RcuV2
{
    public class DmeV21TransmitRow : ExtendedGridRow<TransmitterStat, CDMEv21TransmitterBound>
    {
        private readonly DmeV21KitEnum _dmeV21Kit;
        private readonly IDmeV2M1 _dme;
        public DmeV21TransmitRow(DmeV21KitEnum dmeV21Kit, IDmeV2M1 dme, 
            IMapService map, IAuthService authService, TormenoTracer trace)
            : base(dmeV21Kit.ToString())
        {
            

            _dmeV21Kit = dmeV21Kit;
            _dme = dme;
            DisplayName = DmeV2M1Helper.GetDisplayName(dmeV21Kit);

            Items.Add(new DmeV21TransmitControlCell(dme, dmeV21Kit, authService, map));
            

            Items.AddRange(
                Enum.GetValues(typeof (DmeV21TransmitParam))
                    .Cast<DmeV21TransmitParam>()
                    .Select(c => new DmeV21TransmitCell(dme, dmeV21Kit, c, authService, map, trace)));
        }

        protected override Task<CDMEv21TransmitterBound> InternalReadCfg()
        {
            return DmeV2M1Helper.GetTransmitConfiguration(_dme, this._dmeV21Kit);
        }

        /// <summary>
        /// Runtime statistics are requested only when the complex status has no error and reports
        /// the Run state. Otherwise the row gets a null sample and the device is not queried.
        /// </summary>
        protected override Task<TransmitterStat> InternalReadRtt()
        {
            if (!_dme.ComplexStatus.Value.IsError && _dme.ComplexStatus.Value?.Value.State == ComplexStateEnum.Run)
                return DmeV2M1Helper.GetTransmitRtt(_dme, _dmeV21Kit);

            return Task.FromResult<TransmitterStat>(null);
        }

    }
}
