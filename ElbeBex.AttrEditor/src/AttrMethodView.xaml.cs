using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.AttrEditor
{
    /// <summary>
    /// Логика взаимодействия для AttrMethodView.xaml
    /// </summary>
    public partial class AttrMethodView : UserControl
    {
        /// <summary>
        /// View for one method item; its Update button is tied by name.
        /// </summary>
        public AttrMethodView()
        {
            InitializeComponent();
        }
    }
}
