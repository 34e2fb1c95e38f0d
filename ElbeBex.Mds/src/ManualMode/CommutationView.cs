/*
 * Adds nothing to ControlsGroupView; its constructor only calls the base one.
 */
namespace ElbeBex.Mds.ManualMode
{
    public class CommutationView : ControlsGroupView
    {
        public CommutationView() : base()
        {
        }
    }
}
