/*
 * Empty view class for the commutation widget; all of its behavior comes from the WidgetView base.
 */
namespace ElbeBex.Mds
{
    public sealed class CommutationView : WidgetView
    {
        public CommutationView()
        {
        }
    }
}
