using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>
    /// Логика взаимодействия для StatusLabelView.xaml
    /// </summary>
    public partial class StatusLabelView : UserControl
    {
        public StatusLabelView()
        {
            InitializeComponent();
        }
    }
}
