/*
 * Code-behind of ValueWithTwoIndicatorsView; its constructor loads the layout declared in XAML.
 */
namespace ElbeBex.Mds
{
    public partial class ValueWithTwoIndicatorsView
    {
        public ValueWithTwoIndicatorsView()
        {
            InitializeComponent();
        }
    }
}
