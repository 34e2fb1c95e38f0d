/*
 * Code-behind of a XAML user control whose constructor only loads its markup.
 */
using System.Windows.Controls;

namespace ElbeBex.Rdf.RadiationPattern
{
    public partial class RadiationPatternView : UserControl
    {
        public RadiationPatternView()
        {
            InitializeComponent();
        }
    }
}
