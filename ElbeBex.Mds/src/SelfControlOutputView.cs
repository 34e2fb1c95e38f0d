/*
 * Declares a view type with only an empty constructor.
 */
namespace ElbeBex.Mds
{
    public class SelfControlOutputView : ControlsGroupView
    {
        public SelfControlOutputView()
        {
        }
    }
}
