/*
 * A plain value pair of cause state and disabled flag, used to snapshot or combine any iDiagState.
 */
namespace Tormeno.Net.Service.Diag
{
    using Tormeno.Net.Libs;

    public struct DiagState: iDiagState
    {
        public      DiagState(eCauseState s, bool disabled = false)
        {
            Disabled = disabled;
            State = s;
        }

        public      DiagState(iDiagState o)
        {
            Disabled = o.Disabled;
            State = o.State;
        }

        public bool Disabled {
            get; set;
        }

        public eCauseState State {
            get; set;
        }

        public static DiagState combine(DiagState a, DiagState b)
        {
            // The states are merged through CauseStateExtension.acc, and the result is disabled
            // only when both inputs are. For example, (Alarm, disabled) with (Ok, enabled) gives
            // acc(Alarm, Ok), not disabled.
            return new DiagState(CauseStateExtension.acc(a.State, b.State), a.Disabled && b.Disabled);
        }

        public override string ToString()
        {
            return $"state:{State}, disabled:{Disabled}";
        }
    }
}
