/*
 * Code-behind for the frequency field view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    public partial class FrequencyView : UserControl
    {
        public FrequencyView()
        {
            InitializeComponent();
        }
    }
}
