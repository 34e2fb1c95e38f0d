/*
 * WPF user control code-behind that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
    public partial class KitStatisticView : UserControl
    {
        public KitStatisticView()
        {
            InitializeComponent();
        }
    }
}
