/*
 * Code-behind for a XAML-defined user control; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
    public partial class PrintParamView : UserControl
    {
        public PrintParamView()
        {
            InitializeComponent();
        }
    }
}
