using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.DmRcu {
    /// <summary>
    ///     Логика взаимодействия для ControlButtonsView.xaml
    /// </summary>
    public partial class ControlButtonsView:UserControl {
        public ControlButtonsView() {
            InitializeComponent();
        }
    }
}
