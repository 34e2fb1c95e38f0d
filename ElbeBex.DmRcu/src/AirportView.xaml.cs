/*
 * Code-behind that only loads the control's XAML-defined layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    public partial class AirportView : UserControl
    {
        public AirportView()
        {
            InitializeComponent();
        }
    }
}
