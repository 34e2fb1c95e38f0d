/*
 * Code-behind for the control panel user control; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
    public partial class ControlPanelView : UserControl
    {
        public ControlPanelView()
        {
            InitializeComponent();
        }
    }
}
