/*
 * Code-behind of ScriptDetailsPanelView; its constructor loads the layout declared in XAML.
 */
namespace ElbeBex.Mds.Wizard
{
    public partial class ScriptDetailsPanelView
    {
        public ScriptDetailsPanelView()
        {
            InitializeComponent();
        }
    }
}
