/*
 * Builds one grid row for a single DME receiver kit. The row holds a control cell, then one
 * efficiency cell per efficiency parameter, then one delay cell per delay parameter. All cells
 * share the same device, kit, auth and map services. The base row pulls configuration and runtime
 * data through the two overrides, which forward to the device for this kit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.CDMEv21;
using Net.Services.CfgDmeV21;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
  public class DmeV21ReceiverRow : ExtendedGridRow<IReadOnlyList<ReceiverSensStat>, IReadOnlyList<CDMEv21ReceiverSens>>
  {
    #region Fields

    private readonly DmeV21KitEnum _dmeV21Kit;
    private readonly IDmeV2M1 _dme;

    #endregion

    #region .ctor

    public DmeV21ReceiverRow(DmeV21KitEnum dmeV21Kit, IDmeV2M1 dme, IMapService map, IAuthService authService, [NotNull]TormenoTracer tracer)
      : base(dmeV21Kit.ToString())
    {
      // Only the tracer is null-checked here; dme, map and authService are passed on to the cells
      // unchecked.
      if (tracer == null)
        throw new ArgumentNullException("tracer");
      _dmeV21Kit = dmeV21Kit;
      _dme = dme;
      DisplayName = dmeV21Kit.GetDisplayName();
      Items.Add(new DmeV21ReceiverControlCell(dme, dmeV21Kit, authService, map));

      // Cell order matters: control at 0, efficiency cells next, delay cells after. This lines up
      // with the column indices 0, i+1 and i+1+_eff.Length that DmeV21ReceiverViewModel assigns.
      Items.AddRange(Enum.GetValues(typeof(DmeV21RecieverEfficiencyParam)).Cast<DmeV21RecieverEfficiencyParam>().Select(c => new DmeV21ReceiverEfficiencyCell(dme, dmeV21Kit, c,authService,map,tracer)));
      Items.AddRange(Enum.GetValues(typeof(DmeV21RecieverDelayParam)).Cast<DmeV21RecieverDelayParam>().Select(c => new DmeV21ReceiverDelayCell(dme, dmeV21Kit, c, authService, map,tracer)));
    }

    #endregion

    #region Overrides of ExtendedGridRow<IReadOnlyList<ReceiverSensStat>,IReadOnlyList<CDMEv21ReceiverSens>>

    protected override Task<IReadOnlyList<CDMEv21ReceiverSens>> InternalReadCfg()
    {
      return _dme.GetReceiverConfiguration(_dmeV21Kit);
    }

    protected override Task<IReadOnlyList<ReceiverSensStat>> InternalReadRtt()
    {
      // Runtime data is requested only when the complex status is not an error and its state is
      // On. Otherwise a completed task with a null list is returned, so no device call is made.
      return !_dme.ComplexStatus.Value.IsError && _dme.ComplexStatus.Value?.Value.State == Net.Services.Rcu.ComplexStateEnum.On ? _dme.GetRecieverRtt(_dmeV21Kit) : Task.FromResult((IReadOnlyList<ReceiverSensStat>)null);
    }

    #endregion
  }
}
