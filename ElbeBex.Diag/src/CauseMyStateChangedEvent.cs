/*
 * Carries a cause view model together with the state and reason it had before its latest change,
 * so handlers can record the transition.
 */
namespace ElbeBex.Diag
{
    public class CauseMyStateChangedEvent
    {
        public CauseMyStateChangedEvent(CauseViewModel newCause, StateEnum prevState, string prevReason)
        {
            Cause = newCause;
            PrevReason = prevReason;
            PrevState = prevState;
        }

        public CauseViewModel Cause { get; }

        public string PrevReason { get; }

        public StateEnum PrevState { get; }
    }
}
