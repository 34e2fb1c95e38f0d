/*
 * Code-behind for the angle field view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    public partial class AngleValueView : UserControl
    {
        public AngleValueView()
        {
            InitializeComponent();
        }
    }
}
