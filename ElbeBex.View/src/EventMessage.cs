/*
 * Base for messages routed by an event broker: the direction is fixed at construction, while
 * subscribers can set Handled to stop forwarding.
 */
namespace ElbeBex.View
{
    public abstract class EventMessage
    {
        public EventMessage(EventDirection direction)
        {
            Direction = direction;
        }

        public EventDirection Direction { get; private set; }

        public bool Handled { get; set; }
    }
}
