/*
 * Code-behind of the packet trace window; it only loads the layout defined in XAML.
 */
using System.Windows;

using MahApps.Metro.Controls;

namespace ElbeBex.PacketViewer
{
    /// <summary>
    ///     PacketTraceView.xaml 的交互逻辑
    /// </summary>
    public partial class PacketTraceView : MetroWindow
    {
        public PacketTraceView()
        {
            InitializeComponent();
        }
    }
}
