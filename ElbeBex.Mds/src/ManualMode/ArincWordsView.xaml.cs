#region using

using System.Windows.Controls;

#endregion

namespace ElbeBex.Mds.ManualMode
{
    /// <summary>
    ///     Логика взаимодействия для ArincWordsView.xaml
    /// </summary>
    public partial class ArincWordsView
    {
        /// <summary>
        /// The view declares no content of its own; whatever it shows comes from the view model it
        /// is bound to.
        /// </summary>
        public ArincWordsView()
        {
            InitializeComponent();
        }
    }
}
