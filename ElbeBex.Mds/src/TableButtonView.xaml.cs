/*
 * Code-behind of TableButtonView; the constructor only loads its XAML-declared layout.
 */
namespace ElbeBex.Mds
{
    public partial class TableButtonView
    {
        public TableButtonView()
        {
            InitializeComponent();
        }
    }
}
