/*
 * Code-behind of a MahApps Metro window that only loads its XAML-defined content.
 */
using System.Windows.Controls;
using Caliburn.Micro;
using MahApps.Metro.Controls;

namespace ElbeBex.TimeSync {
    public partial class SyncTimeWindowView : MetroWindow {
        public SyncTimeWindowView() {
            InitializeComponent();
        }
    }
}
