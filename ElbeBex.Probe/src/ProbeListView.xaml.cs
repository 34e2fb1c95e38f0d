/*
 * Code-behind for the journal list view; it only loads the XAML.
 */
using System.Windows.Controls;

namespace ElbeBex.Probe
{
    public partial class ProbeListView : UserControl
    {
        public ProbeListView()
        { 
            InitializeComponent();
        }
    }
}
