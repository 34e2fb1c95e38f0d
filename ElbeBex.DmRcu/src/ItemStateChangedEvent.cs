/*
 * Message bubbled by DmCauseViewModel when a cause's state is first reported or changes; it
 * carries the cause, so receivers read its current state.
 */
namespace ElbeBex.DmRcu
{
    public class ItemStateChangedEvent
    {
        public ItemStateChangedEvent(CauseViewModel cause)
        {
            Cause = cause;
        }

        public CauseViewModel Cause { get; }
    }
}
