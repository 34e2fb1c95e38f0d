using System.Windows;
using MahApps.Metro.Controls;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Interaction logic for RcuBaseWindowView.xaml
    /// </summary>
    public partial class RcuBaseWindowView : MetroWindow
    {
        /// <summary>
        /// InitializeComponent loads the matching XAML into this MetroWindow.
        /// </summary>
        public RcuBaseWindowView()
        {
            InitializeComponent();
        }
    }
}
