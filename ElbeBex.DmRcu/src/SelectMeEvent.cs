/*
 * Event asking to select its sender, raised by DmAirportViewModel.GoToMe.
 */
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    public class SelectMeEvent
    {
        public SelectMeEvent(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; }
    }
}
