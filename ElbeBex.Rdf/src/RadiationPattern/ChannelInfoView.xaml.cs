/*
 * Code-behind for a XAML user control; the constructor just loads its markup.
 */
using System.Windows.Controls;

namespace ElbeBex.Rdf.RadiationPattern
{
    public partial class ChannelInfoView : UserControl
    {
        public ChannelInfoView()
        {
            InitializeComponent();
        }
    }
}
