using System.Windows.Controls;

namespace ElbeBex.Events
{
    /// <summary>
    /// Interaction logic for EventSettingsView.xaml
    /// </summary>
    public partial class EventSettingsView : UserControl
    {
        public EventSettingsView()
        {
            InitializeComponent();
        }
    }
}
