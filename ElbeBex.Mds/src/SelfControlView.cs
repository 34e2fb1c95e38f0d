/*
 * Declares a view type with only an empty constructor.
 */
namespace ElbeBex.Mds
{
    public class SelfControlView : WidgetView
    {
        public SelfControlView()
        {
        }
    }
}
