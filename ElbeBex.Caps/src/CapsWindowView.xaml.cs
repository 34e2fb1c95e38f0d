using MahApps.Metro.Controls;

namespace ElbeBex.Caps
{
    /// <summary>
    /// The capabilities table of one device, grouped by key group.
    /// </summary>
    public partial class CapsWindowView : MetroWindow
    {
        public CapsWindowView()
        {
            InitializeComponent();
        }
    }
}
