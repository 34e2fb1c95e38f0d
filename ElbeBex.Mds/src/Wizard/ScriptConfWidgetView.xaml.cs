/*
 * Code-behind of ScriptConfWidgetView; the constructor only loads its XAML-declared layout.
 */
namespace ElbeBex.Mds.Wizard
{
    public partial class ScriptConfWidgetView
    {
        public ScriptConfWidgetView()
        {
            InitializeComponent();
        }
    }
}
