/*
 * Code-behind for the group-view control; its constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.Mds.ManualMode
{
    /// <summary>
    /// Логика взаимодействия для WordBaseSetView.xaml
    /// </summary>
    public partial class WordBaseSetView : UserControl
    {
        public WordBaseSetView()
        {
            InitializeComponent();
        }
    }
}
