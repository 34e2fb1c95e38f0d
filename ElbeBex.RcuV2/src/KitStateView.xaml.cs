using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Логика взаимодействия для KitStateView.xaml
    /// </summary>
    public partial class KitStateView : UserControl
    {
        /// <summary>
        /// Standard WPF code-behind; the view's behaviour lives in KitStateViewModel.
        /// </summary>
        public KitStateView()
        {
            InitializeComponent();
        }
    }
}
