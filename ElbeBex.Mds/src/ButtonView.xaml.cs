/*
 * Code-behind of ButtonView; its constructor loads the layout declared in XAML.
 */
namespace ElbeBex.Mds
{
    public partial class ButtonView
    {
        public ButtonView()
        {
            InitializeComponent();
        }
    }
}
