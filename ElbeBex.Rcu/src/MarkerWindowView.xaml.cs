/*
 * MetroWindow code-behind with no logic beyond loading its XAML-defined content.
 */
using MahApps.Metro.Controls;
using System.Windows.Controls;

namespace ElbeBex.Rcu {
    public partial class MarkerWindowView : MetroWindow {
        public MarkerWindowView() {
            InitializeComponent();
        }
    }
}
