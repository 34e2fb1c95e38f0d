/*
 * Code-behind for a XAML user control; construction just loads its markup.
 */
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    public partial class StateView : UserControl
    {
        public StateView()
        {
            InitializeComponent();
        }
    }
}
