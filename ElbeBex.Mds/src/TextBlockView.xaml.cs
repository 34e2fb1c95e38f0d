/*
 * Code-behind of TextBlockView; its constructor loads the layout declared in XAML.
 */
namespace ElbeBex.Mds
{
    public partial class TextBlockView
    {
        public TextBlockView()
        {
            InitializeComponent();
        }
    }
}
