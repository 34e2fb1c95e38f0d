/*
 * Code-behind for a WPF user control; its constructor only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.DeviceBrowser
{
    /// <summary>
    /// Логика взаимодействия для CommonPanelView.xaml
    /// </summary>
    public partial class CommonPanelView : UserControl
    {
        public CommonPanelView()
        {
            InitializeComponent();
        }
    }
}
