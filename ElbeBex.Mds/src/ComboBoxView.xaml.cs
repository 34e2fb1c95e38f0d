/*
 * Code-behind of ComboBoxView; its constructor loads the layout declared in XAML.
 */
namespace ElbeBex.Mds
{
    public partial class ComboBoxView
    {
        public ComboBoxView()
        {
            InitializeComponent();
        }
    }
}
