/*
 * Code-behind for a XAML user control, built by loading its markup.
 */
using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
    public partial class TextBoxDialogView : UserControl
    {
        public TextBoxDialogView()
        {
            InitializeComponent();
        }
    }
}
