/*
 * Code-behind of TextBoxView; its constructor loads the layout declared in XAML.
 */
namespace ElbeBex.Mds
{
    public partial class TextBoxView
    {
        public TextBoxView()
        {
            InitializeComponent();
        }
    }
}
