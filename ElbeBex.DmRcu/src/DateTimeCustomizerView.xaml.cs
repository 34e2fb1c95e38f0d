/*
 * Code-behind with no logic of its own: the constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>The trace filter's time range.</summary>
    public partial class DateTimeCustomizerView : UserControl
    {
        public DateTimeCustomizerView()
        {
            InitializeComponent();
        }
    }
}
