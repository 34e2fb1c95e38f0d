/*
 * Empty view class deriving from WidgetsPanelView, with no behaviour of its own.
 */
namespace ElbeBex.Mds
{
    using System.Windows.Controls;

    public class GeneratorWidgetPanelView : WidgetsPanelView
    {
        public GeneratorWidgetPanelView()
        {
        }
    }
}
