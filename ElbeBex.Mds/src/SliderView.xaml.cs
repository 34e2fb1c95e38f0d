/*
 * Code-behind of SliderView; its constructor loads the layout declared in XAML.
 */
namespace ElbeBex.Mds
{
    public partial class SliderView
    {
        public SliderView()
        {
            InitializeComponent();
        }
    }
}
