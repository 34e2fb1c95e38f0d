/*
 * Code-behind of IndicatorView; the constructor only loads its XAML-declared layout.
 */
namespace ElbeBex.Mds
{
    public partial class IndicatorView
    {
        public IndicatorView()
        {
            InitializeComponent();
        }
    }
}
