using System.Windows.Controls;

namespace ElbeBex.Mds.Wizard
{
    /// <summary>
    /// Interaction logic for TestWizardView.xaml
    /// </summary>
    public partial class TestWizardView : UserControl
    {
        /// <summary>
        /// Buttons are bound by name to view model members of the same name.
        /// </summary>
        public TestWizardView() {InitializeComponent();}
    }
}
