/*
 * Code-behind of TextBoxTwoValuesView; the constructor only loads its XAML-declared layout.
 */
namespace ElbeBex.Mds
{
    public partial class TextBoxTwoValuesView
    {
        public TextBoxTwoValuesView()
        {
            InitializeComponent();
        }
    }
}
