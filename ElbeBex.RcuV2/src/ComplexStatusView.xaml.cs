/*
 * Code-behind for the complex status user control; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
    public partial class ComplexStatusView : UserControl
    {
        public ComplexStatusView()
        {
            InitializeComponent();
        }
    }
}
