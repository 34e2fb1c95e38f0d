/*
 * Empty view class deriving from WidgetView, with no behaviour of its own.
 */
namespace ElbeBex.Mds
{
    using System.Windows.Controls;

    public class GeneratorSelectionView : WidgetView
    {
        public GeneratorSelectionView()
        {
        }
    }
}
