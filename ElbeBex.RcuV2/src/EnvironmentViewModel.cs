/*
 * Shows environment sensor status as rows of its own group: two AC inputs, smoke, movement, light
 * barrier and temperature. The values come from Sample<ComplexStatus> values. Each good sample
 * rewrites every row and the visibility from its Env part. A failed sample sets all rows to
 * Unknown and leaves visibility unchanged.
 */
using System;
using CommonKit;
using Net.Services.Rcu;

namespace ElbeBex.RcuV2
{
  public class EnvironmentViewModel : GroupValueWithStateViewModel, IObserver<Sample<ComplexStatus>>
  {
    public EnvironmentViewModel()
    {
      DisplayName = RS.EnvironmentViewModel_DisplayName;
      this[RS.EnvironmentViewModel_EsACFail2].Set(StateEnum.Unknown);
      this[RS.EnvironmentViewModel_EsACFail1].Set(StateEnum.Unknown);
      this[RS.EnvironmentViewModel_EsSmokeSensor].Set(StateEnum.Unknown);
      this[RS.EnvironmentViewModel_EsMovementSensor].Set(StateEnum.Unknown);
      this[RS.EnvironmentViewModel_EsLightBarrier].Set(StateEnum.Unknown);
      this[RS.EnvironmentViewModel_Temperature].Set(StateEnum.Unknown);
      // The group is visible until the first good sample decides otherwise.
      IsVisible = true;
    }

    public void OnNext(Sample<ComplexStatus> value)
    {
      if (value.IsError)
      {
        SetToUnknown();
        return;
      }
      InternalUpdate(value.Value.Env);
    }

    private void InternalUpdate(Enviroment v)
    {
      // A zero Valid hides the group, but the rows below are still updated from the same data.
      IsVisible = v.Valid != 0;
      // An EsACFail flag that is true shows as Normal, and false shows as Error.
      this[RS.EnvironmentViewModel_EsACFail1].Set(v.Status.EsACFail1 ? StateEnum.Normal : StateEnum.Error);
      this[RS.EnvironmentViewModel_EsACFail2].Set(v.Status.EsACFail2 ? StateEnum.Normal : StateEnum.Error);
      // Smoke and movement follow the opposite rule: a true flag is Error, false is Normal.
      this[RS.EnvironmentViewModel_EsSmokeSensor].Set(v.Status.EsSmokeSensor ? RS.EnvironmentViewModel_EsSmokeSensor_Fire : RS.EnvironmentViewModel_EsSmokeSensor_Norm, v.Status.EsSmokeSensor ? StateEnum.Error : StateEnum.Normal);
      this[RS.EnvironmentViewModel_EsMovementSensor].Set(v.Status.EsMovementSensor ? RS.EnvironmentViewModel_EsMovementSensor_Fail : RS.EnvironmentViewModel_EsMovementSensor_Norm, v.Status.EsMovementSensor ? StateEnum.Error : StateEnum.Normal);
      // The four checks cover each combination of the enable and failed flags, so exactly one text
      // is written. Failed is Error whether or not the barrier is enabled; not failed is Normal.
      if (v.Status.EsLightBarrierEnable && v.Status.EsLightBarrierFailed)
      {
        this[RS.EnvironmentViewModel_EsLightBarrier].Set(RS.EnvironmentViewModel_EsLightBarrier_1, StateEnum.Error);
      }
      if (!v.Status.EsLightBarrierEnable && v.Status.EsLightBarrierFailed)
      {
        this[RS.EnvironmentViewModel_EsLightBarrier].Set(RS.EnvironmentViewModel_EsLightBarrier_2, StateEnum.Error);
      }
      if (v.Status.EsLightBarrierEnable && !v.Status.EsLightBarrierFailed)
      {
        this[RS.EnvironmentViewModel_EsLightBarrier].Set(RS.EnvironmentViewModel_EsLightBarrier_3, StateEnum.Normal);
      }
      if (!v.Status.EsLightBarrierEnable && !v.Status.EsLightBarrierFailed)
      {
        this[RS.EnvironmentViewModel_EsLightBarrier].Set(RS.EnvironmentViewModel_EsLightBarrier_4, StateEnum.Normal);
      }
      // Temperature carries only formatted text; StateEnum.None gives it no Normal, Warning or
      // Error state.
      this[RS.EnvironmentViewModel_Temperature].Set(RS.EnvironmentViewModel_Temperature_Format.FormatWith(v.Temperature), StateEnum.None);
    }

    /// <summary>
    /// A failure or completion of the stream is ignored here, and the rows keep their last values.
    /// </summary>
    public void OnError(Exception error)
    {
    }

    public void OnCompleted()
    {
    }
  }
}
