/*
 * Code-behind for a XAML user control, built by loading its markup.
 */
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    public partial class TextStateView : UserControl
    {
        public TextStateView()
        {
            InitializeComponent();
        }
    }
}
