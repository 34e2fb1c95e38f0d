/*
 * Code-behind for a WPF user control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds.ManualMode
{
    public partial class BitIndicatorView : UserControl
    {
        public BitIndicatorView()
        {
            InitializeComponent();
        }
    }
}
