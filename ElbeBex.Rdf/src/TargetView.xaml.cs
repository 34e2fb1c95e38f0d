/*
 * Code-behind for a XAML user control; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    public partial class TargetView : UserControl
    {
        public TargetView()
        {
            InitializeComponent();
        }
    }
}
