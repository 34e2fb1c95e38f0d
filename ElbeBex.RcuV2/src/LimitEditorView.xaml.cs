/*
 * Code-behind of a user control whose constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
    public partial class LimitEditorView : UserControl
    {
        public LimitEditorView()
        {
            InitializeComponent();
        }
    }
}
