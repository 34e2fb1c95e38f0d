/*
 * Code-behind for a WPF user control whose constructor does nothing but load its XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.DeviceBrowser
{
    /// <summary>
    /// Логика взаимодействия для DeviceListView.xaml
    /// </summary>
    public partial class DeviceListView : UserControl
    {
        public DeviceListView()
        {
            InitializeComponent();
        }
    }
}
