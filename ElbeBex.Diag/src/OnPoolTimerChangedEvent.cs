/*
 * Carries a new polling time factor and its display label to subscribers when the polling speed
 * changes.
 */
namespace ElbeBex.Diag
{
    /// <summary> Смена ускорения процесса опроса. </summary>
    public class OnPoolTimerChangedEvent
    {
        public float NewPoolTime { get; }
        public string NewPoolSpeedDisplayName { get; }

        public OnPoolTimerChangedEvent(float newPoolTime, string newPoolSpeedDisplayName)
        {
            NewPoolTime = newPoolTime;
            NewPoolSpeedDisplayName = newPoolSpeedDisplayName;
        }
    }
}
