/*
 * Code-behind of GeneratorDetailView; its constructor loads the layout declared in XAML.
 */
namespace ElbeBex.Mds.Wizard
{
    public partial class GeneratorDetailView
    {
        public GeneratorDetailView()
        {
            InitializeComponent();
        }
    }
}
