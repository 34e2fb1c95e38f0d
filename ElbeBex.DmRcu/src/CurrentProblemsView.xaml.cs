using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>The current problems, newest first; selecting one goes to its beacon.</summary>
    public partial class CurrentProblemsView : UserControl
    {
        public CurrentProblemsView()
        {
            InitializeComponent();
        }
    }
}
