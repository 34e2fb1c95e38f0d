using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    public partial class ChannelFilterItemView : UserControl
    {
        public ChannelFilterItemView()
        {
            InitializeComponent();
        }
    }
}
