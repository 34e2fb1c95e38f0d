using System.Windows.Controls;

namespace ElbeBex.Events
{
    /// <summary>
    /// Interaction logic for EventSettingsView.xaml
    /// </summary>
    public partial class EventSettingsView : UserControl
    {
        /// <summary>
        /// As with the journal window, InitializeComponent is not called here.
        /// </summary>
        public EventSettingsView()
        {
        }
    }
}
