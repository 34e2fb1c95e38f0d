/*
 * Code-behind of CheckBoxView; the constructor only loads its XAML-declared layout.
 */
namespace ElbeBex.Mds
{
    public partial class CheckBoxView
    {
        public CheckBoxView()
        {
            InitializeComponent();
        }
    }
}
