/*
 * Code-behind for the impulse scheme control; its constructor only loads the XAML-defined content.
 */
namespace ElbeBex.RcuV2
{
    using System.Windows.Controls;

    public partial class DmeV21ImpulseSchemeView : UserControl
    {
        public DmeV21ImpulseSchemeView()
        {
            this.InitializeComponent();
        }
    }
}
