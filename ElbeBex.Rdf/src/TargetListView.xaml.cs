/*
 * Code-behind of a XAML user control, built by loading its markup.
 */
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    public partial class TargetListView : UserControl
    {
        public TargetListView()
        {
            InitializeComponent();
        }
    }
}
