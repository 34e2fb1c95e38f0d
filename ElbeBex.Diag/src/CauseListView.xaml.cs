using System.Windows.Controls;

namespace ElbeBex.Diag
{
    /// <summary>
    /// Логика взаимодействия для CauseListView.xaml
    /// </summary>
    public partial class CauseListView : UserControl
    {
        public CauseListView()
        {
            // Creates the named DataGrid that Export and SelectedCause reach through GetView.
            InitializeComponent();
        }
    }
}
