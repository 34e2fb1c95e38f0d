/*
 * Code-behind of TextBoxWithUpDownView; the constructor only loads its XAML-declared layout.
 */
namespace ElbeBex.Mds
{
    public partial class TextBoxWithUpDownView
    {
        public TextBoxWithUpDownView()
        {
            InitializeComponent();
        }
    }
}
