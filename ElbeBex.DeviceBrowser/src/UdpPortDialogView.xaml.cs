/*
 * Code-behind for a MahApps Metro window; its constructor only loads the window's XAML layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace ElbeBex.DeviceBrowser
{
    /// <summary>
    /// Логика взаимодействия для UdpPortDialogView.xaml
    /// </summary>
    public partial class UdpPortDialogView : MetroWindow
    {
        public UdpPortDialogView()
        {
            InitializeComponent();
        }
    }
}
