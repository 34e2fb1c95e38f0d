/*
 * Declares an empty view type that adds nothing to its ControlsGroupView base.
 */
namespace ElbeBex.Mds
{
    public class ArincWordView : ControlsGroupView
    {
        public ArincWordView()
        {
        }
    }
}
