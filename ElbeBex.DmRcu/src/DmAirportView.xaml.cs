/*
 * Code-behind whose only work is loading the XAML markup in its constructor.
 */
using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>The airport: its clusters.</summary>
    public partial class DmAirportView : UserControl
    {
        public DmAirportView()
        {
            InitializeComponent();
        }
    }
}
