/*
 * Bubbling event raised by edited fields once their new text passes validation.
 */
using ElbeBex.View;

namespace ElbeBex.Rdf
{
    public class TabelChangedByUserEvent : EventMessage
    {
        public TabelChangedByUserEvent() : base(EventDirection.Bubble)
        {

        }
    }
}
