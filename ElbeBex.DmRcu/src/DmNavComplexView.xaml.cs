using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>
    /// Логика взаимодействия для DmNavComplexView.xaml
    /// </summary>
    public partial class DmNavComplexView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the markup; no logic here.
        /// </summary>
        public DmNavComplexView()
        {
            InitializeComponent();
        }
    }
}
