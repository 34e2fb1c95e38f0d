/*
 * Declares message types that carry no data and differ only in the direction passed to
 * EventMessage. User edits and accepted changes are sent Bubble; value refreshes, resets to
 * unknown and number-base changes are sent Tunnel.
 */
namespace ElbeBex.View
{
    public class AcceptChangesEvent : EventMessage
    {
        public AcceptChangesEvent() : base(EventDirection.Bubble)
        {
        }
    }

    public class ValueChangedByUserEvent : EventMessage
    {
        public ValueChangedByUserEvent() : base(EventDirection.Bubble)
        {
        }
    }
    public class ValueUpdatedEvent : EventMessage
    {
        public ValueUpdatedEvent(): base(EventDirection.Tunnel)
        {
        }
    }

    public class SetToUnknownEvent : EventMessage
    {
        public SetToUnknownEvent() : base(EventDirection.Tunnel)
        {
        }
    }
    public class NumberBaseChangeEvent : EventMessage
    {
        public NumberBaseChangeEvent() : base(EventDirection.Tunnel)
        {
        }
    }



}
