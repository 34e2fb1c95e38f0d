/*
 * Empty widget view deriving from WidgetView; its constructor adds nothing.
 */
namespace ElbeBex.Mds
{
    public class BlockCommandWidgetView : WidgetView
    {
        public BlockCommandWidgetView()
        {
        }
    }
}
