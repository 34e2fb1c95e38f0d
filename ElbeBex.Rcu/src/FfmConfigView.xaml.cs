/*
 * WPF user control code-behind whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ElbeBex.Rcu {
    public partial class FfmConfigView : UserControl {
        public FfmConfigView() {
            InitializeComponent();
        }
    }
}
