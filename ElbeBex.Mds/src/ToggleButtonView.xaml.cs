/*
 * Code-behind of ToggleButtonView; its constructor loads the layout declared in XAML.
 */
namespace ElbeBex.Mds
{
    public partial class ToggleButtonView
    {
        public ToggleButtonView()
        {
            InitializeComponent();
        }
    }
}
