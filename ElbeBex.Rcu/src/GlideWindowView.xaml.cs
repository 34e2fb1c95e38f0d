/*
 * MahApps MetroWindow code-behind whose constructor just loads the window's XAML.
 */
using MahApps.Metro.Controls;
using System.Windows.Controls;

namespace ElbeBex.Rcu {
    public partial class GlideWindowView : MetroWindow {
        public GlideWindowView() {
            InitializeComponent();
        }
    }
}
