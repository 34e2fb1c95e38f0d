/*
 * A WidgetViewModel subtype with no members or behaviour of its own.
 */
namespace ElbeBex.Mds
{
    public class VerticalPanelViewModel : WidgetViewModel
    {
        public VerticalPanelViewModel()
        {

        }
    }
}
