/*
 * Code-behind for a WPF user control; construction only runs InitializeComponent to build the
 * XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.DeviceBrowser
{
    /// <summary>
    /// Логика взаимодействия для DeviceSettingsView.xaml
    /// </summary>
    public partial class DeviceSettingsView : UserControl
    {
        public DeviceSettingsView()
        {
            InitializeComponent();
        }
    }
}
