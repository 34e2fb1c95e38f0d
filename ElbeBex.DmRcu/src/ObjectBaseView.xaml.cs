/*
 * Code-behind of the object base view; its constructor only loads XAML.
 */
using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    public partial class ObjectBaseView : UserControl
    {
        public ObjectBaseView()
        {
            InitializeComponent();
        }
    }
}
