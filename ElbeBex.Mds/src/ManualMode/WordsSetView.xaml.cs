/*
 * Code-behind that loads the shared XAML layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds.ManualMode
{
    public partial class WordsSetView : UserControl
    {
        public WordsSetView()
        {
            this.InitializeComponent();
        }
    }
}
