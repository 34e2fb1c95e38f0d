/*
 * Shows four power supply alarms from each complex status sample, using a selector supplied by the
 * caller to pick which SupplyState to read. The constructor creates all four entries as Unknown,
 * so they exist before the first sample arrives. Error samples reset every entry to Unknown. Valid
 * samples set visibility from SsValid and set each alarm to Error or Normal.
 */
using System;
using CommonKit;
using Net.Services.Rcu;

namespace ElbeBex.RcuV2
{
    public class PowerSupplyViewModel : GroupValueWithStateViewModel, IObserver<Sample<ComplexStatus>>
    {
        private readonly Func<ComplexStatus, SupplyState> _valueSelector;


        public PowerSupplyViewModel(Func<ComplexStatus, SupplyState> valueSelector)
        {
            // A null selector throws ArgumentNullException.
            if (valueSelector == null) throw new ArgumentNullException(nameof(valueSelector));
            _valueSelector = valueSelector;
            this[RS.PowerSupplyViewModel_SsACFail].Set(StateEnum.Unknown);
            this[RS.PowerSupplyViewModel_SsBatteryLow].Set(StateEnum.Unknown);
            this[RS.PowerSupplyViewModel_SsDCLow].Set(StateEnum.Unknown);
            this[RS.PowerSupplyViewModel_Ss24V].Set(StateEnum.Unknown);
        }


        public void OnNext(Sample<ComplexStatus> data)
        {
            if (data.IsError) { SetToUnknown(null); return; }

            InternalUpdate(_valueSelector(data.Value));
        }

        private void InternalUpdate(SupplyState v)
        {
            // When SsValid is false the group is hidden, but the same sample still updates its
            // values.
            IsVisible = v.SsValid;
            // Each alarm flag maps true to Error and false to Normal; Unknown comes only from errors
            // or the initial state.
            this[RS.PowerSupplyViewModel_SsACFail].Set(v.SsACFail ? StateEnum.Error : StateEnum.Normal);
            this[RS.PowerSupplyViewModel_SsBatteryLow].Set(v.SsBatteryLow ? StateEnum.Error : StateEnum.Normal);
            this[RS.PowerSupplyViewModel_SsDCLow].Set(v.SsDCLow ? StateEnum.Error : StateEnum.Normal);
            this[RS.PowerSupplyViewModel_Ss24V].Set(v.Ss24V ? StateEnum.Error : StateEnum.Normal);
        }

        public void OnError(Exception error)
        {
        }
        public void OnCompleted() { }
    }
}
