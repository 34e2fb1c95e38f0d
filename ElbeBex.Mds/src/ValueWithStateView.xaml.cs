/*
 * Code-behind of ValueWithStateView; the constructor only loads its XAML-declared layout.
 */
namespace ElbeBex.Mds
{
    public partial class ValueWithStateView
    {
        public ValueWithStateView()
        {
            InitializeComponent();
        }
    }
}
