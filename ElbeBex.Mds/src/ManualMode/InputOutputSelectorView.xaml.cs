/*
 * Code-behind for InputOutputSelectorView; it only loads the XAML layout through
 * InitializeComponent.
 */
#region using

using System.Windows.Controls;

#endregion

namespace ElbeBex.Mds.ManualMode
{
    /// <summary>
    ///     Логика взаимодействия для InputOutputSelectorView.xaml
    /// </summary>
    public partial class InputOutputSelectorView
    {
        public InputOutputSelectorView()
        {
            InitializeComponent();
        }
    }
}
