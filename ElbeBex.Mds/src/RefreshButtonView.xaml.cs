/*
 * Code-behind of RefreshButtonView; its constructor loads the layout declared in XAML.
 */
namespace ElbeBex.Mds
{
    public partial class RefreshButtonView
    {
        public RefreshButtonView()
        {
            InitializeComponent();
        }
    }
}
