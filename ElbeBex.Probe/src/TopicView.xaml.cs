using System.Windows.Controls;

namespace ElbeBex.Probe
{
    /// <summary>
    /// Interaction logic for TopicView.xaml
    /// </summary>
    public partial class TopicView : UserControl
    {
        public TopicView()
        {
            InitializeComponent();
        }
    }
}
