/*
 * Code-behind for the journal window; it only loads the XAML layout.
 */
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace ElbeBex.Events
{
    /// <summary>
    /// Interaction logic for EventWindowView.xaml
    /// </summary>
    public partial class EventWindowView : MetroWindow
    {
        public EventWindowView()
        {
            InitializeComponent();
        }
    }
}
