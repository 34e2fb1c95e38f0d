/*
 * WPF control code-behind that only loads its XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
    public partial class FfmSidCodeConfigView : UserControl
    {
        public FfmSidCodeConfigView()
        {
            InitializeComponent();
        }
    }
}
