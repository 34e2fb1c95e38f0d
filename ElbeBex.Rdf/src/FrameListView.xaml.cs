using ElbeBex.View;
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    /// <summary>
    /// Логика взаимодействия для FrameListView.xaml
    /// </summary>
    public partial class FrameListView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the list binds to Items by name.
        /// </summary>
        public FrameListView()
        {
            InitializeComponent();
        }
    }
}
