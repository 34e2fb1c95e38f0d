/*
 * Code-behind for a XAML user control, built by loading its markup.
 */
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    public partial class FrameView : UserControl
    {
        public FrameView()
        {
            InitializeComponent();
        }
    }
}
