/*
 * Code-behind of a XAML user control; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    public partial class RdfConfigView : UserControl
    {
        public RdfConfigView()
        {
            InitializeComponent();
        }
    }
}
