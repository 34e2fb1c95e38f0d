/*
 * Declares a view type that adds nothing to GroupBoxView.
 */
namespace ElbeBex.RcuV2
{
    public class GroupValueWithStateView : GroupBoxView
    {
        public GroupValueWithStateView()
        {
        }
    }
}
