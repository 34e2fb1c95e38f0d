/*
 * Code-behind of a XAML user control; the constructor only loads markup.
 */
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    public partial class EnvironmentView : UserControl
    {
        public EnvironmentView()
        {
            InitializeComponent();
        }
    }
}
