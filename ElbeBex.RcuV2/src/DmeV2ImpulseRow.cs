/*
 * One grid row for a DME kit. It holds the alarm control cell first and then one cell per impulse
 * parameter. It reads the kit's impulse configuration through the helper, and it reads runtime
 * statistics only while the device's complex status carries no error and is in the Executed state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElbeBex.Core;
using Net.Services.Beacons;
using Net.Services.Rcu;
using Net.Services.Trace;
using Net.Services;
using Net.Services.CDMEv21;
using Net.Services.CfgDmeV21;

namespace ElbeBex.RcuV2
{
    public class DmeV2ImpulseRow : ExtendedGridRow<ImpulseStat, CDMEv21ModulatorBound>
    {
        private readonly DmeV21KitEnum _dmeV21Kit;

        private readonly IDmeV2M1 _dme;

        public DmeV2ImpulseRow(DmeV21KitEnum dmeV21Kit, IDmeV2M1 dme, IMapService map, IAuthService authService, TormenoTracer tracer)
            : base(dmeV21Kit.ToString())
        {
            _dmeV21Kit = dmeV21Kit;
            _dme = dme;
            DisplayName = DmeV2M1Helper.GetDisplayName(dmeV21Kit);
            Items.Add(new DmeV21ImpulseControlCell(dme, dmeV21Kit, authService, map));
            // Cells are created in enum order after the control cell, which keeps them aligned
            // with the view model's column indices.
            Items.AddRange(Enum.GetValues(typeof(DmeV21ImpulseParam)).Cast<DmeV21ImpulseParam>().Select(c =>
                new DmeV21ImpulseCell(dme, dmeV21Kit, c, authService, map, tracer)));
        }

        protected override Task<CDMEv21ModulatorBound> InternalReadCfg()
        {
            return DmeV2M1Helper.GetImpulseConfiguration(_dme, _dmeV21Kit);
        }

        protected override Task<ImpulseStat> InternalReadRtt()
        {
            // When the status is an error or is not Executed, a completed task with a null
            // statistic is returned and the device is not queried for runtime data.
            return _dme.ComplexStatus.Value.IsError || _dme.ComplexStatus.Value?.Value.State != ComplexStateEnum.Executed
                ? Task.FromResult<ImpulseStat>(null)
                : DmeV2M1Helper.GetImpulseRtt(_dme, _dmeV21Kit);
        }
    }
}
