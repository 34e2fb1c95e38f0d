using System.Windows.Controls;

namespace ElbeBex.AttrEditor
{
    /// <summary>
    /// View for one property item in the edited items panel.
    /// </summary>
    public partial class AttrPropertyView : UserControl
    {
        public AttrPropertyView()
        {
            InitializeComponent();
        }
    }
}
