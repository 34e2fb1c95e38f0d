#region using

using System.Windows.Controls;

#endregion

namespace ElbeBex.Mds.Wizard.ScriptList
{
    /// <summary>
    /// Логика взаимодействия для progress.xaml
    /// </summary>
    public partial class Progress
    {
        /// <summary>
        /// The ListView named Items is bound by convention to the view model's Items collection, as
        /// on the configure page.
        /// </summary>
        public Progress()
        {
            InitializeComponent();
        }

    }
}
