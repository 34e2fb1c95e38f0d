/*
 * Code-behind of a XAML user control; construction only loads its markup.
 */
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    public partial class PowerSupplyView : UserControl
    {
        public PowerSupplyView()
        {
            InitializeComponent();
        }
    }
}
