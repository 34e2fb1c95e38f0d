/*
 * Two table-level events: TableChangedByUserEvent bubbles up carrying the changed table's number,
 * and TablesSavedEvent tunnels down to clear change marks.
 */
using ElbeBex.View;

#pragma warning disable 1591

namespace ElbeBex.Rdf
{
    public class TableChangedByUserEvent : EventMessage
    {
        public TableChangedByUserEvent(int tableNumber) : base(EventDirection.Bubble)
        {
            TableNumber = tableNumber;
        }

        public int TableNumber
        {
            get;
        }
    }

    internal class TablesSavedEvent : EventMessage
    {
        public TablesSavedEvent() : base(EventDirection.Tunnel)
        {

        }
    }
}
