using System.Windows.Controls;

namespace ElbeBex.Caps
{
    /// <summary>
    /// One key: its icon, title and value; secure keys have the lock button.
    /// </summary>
    public partial class CapsItemView : UserControl
    {
        public CapsItemView()
        {
            InitializeComponent();
        }
    }
}
