/*
 * Code-behind of the control panel view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    public partial class ControlPanelView : UserControl
    {
        public ControlPanelView()
        {
            InitializeComponent();
        }
    }
}
