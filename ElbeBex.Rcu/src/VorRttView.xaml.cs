/*
 * User control code-behind whose layout comes entirely from the XAML that InitializeComponent
 * loads.
 */
using System.Windows.Controls;

namespace ElbeBex.Rcu {
    public partial class VorRttView : UserControl {
        public VorRttView() {
            InitializeComponent();
        }
    }
}
