/*
 * WPF control code-behind that only loads its XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
    public partial class FfmSidCodeView : UserControl
    {
        public FfmSidCodeView()
        {
            InitializeComponent();
        }
    }
}
