/*
 * Declares a view type with only an empty constructor.
 */
namespace ElbeBex.Mds
{
    public class SelfControlInputView : ControlsGroupView
    {
        public SelfControlInputView()
        {
        }
    }
}
