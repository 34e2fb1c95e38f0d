/*
 * Declares an empty view type that adds nothing beyond its WidgetView base.
 */
namespace ElbeBex.Mds
{
    public class IlsOutputSelectorView : WidgetView
    {
        public IlsOutputSelectorView()
        {
        }
    }
}
