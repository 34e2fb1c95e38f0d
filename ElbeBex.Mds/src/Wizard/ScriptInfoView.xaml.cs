/*
 * Code-behind of ScriptInfoView; the constructor only loads its XAML-declared layout.
 */
namespace ElbeBex.Mds.Wizard
{
    public partial class ScriptInfoView
    {
        public ScriptInfoView()
        {
            InitializeComponent();
        }
    }
}
