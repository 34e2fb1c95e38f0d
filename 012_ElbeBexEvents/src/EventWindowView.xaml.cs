using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace ElbeBex.Events
{
    /// <summary>
    /// Interaction logic for EventWindowView.xaml
    /// </summary>
    public partial class EventWindowView : MetroWindow
    {
        /// <summary>
        /// InitializeComponent is not called, so the XAML content comes from elsewhere if it is
        /// loaded at all.
        /// </summary>
        public EventWindowView()
        {
        }
    }
}
