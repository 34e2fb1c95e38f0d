using System.Windows.Controls;

namespace ElbeBex.Diag
{
    /// <summary>
    /// Логика взаимодействия для TileView.xaml
    /// </summary>
    public partial class TileView : UserControl
    {
        /// <summary>
        /// Shows a tile; all of its behavior is in TileViewModel.
        /// </summary>
        public TileView()
        {
            InitializeComponent();
        }
    }

}
