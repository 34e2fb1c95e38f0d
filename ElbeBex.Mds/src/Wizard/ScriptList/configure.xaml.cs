#region using

using System.Windows.Controls;

#endregion

namespace ElbeBex.Mds.Wizard.ScriptList
{
    /// <summary>
    /// Логика взаимодействия для configure.xaml
    /// </summary>
    public partial class Configure
    {
        /// <summary>
        /// The ListView named Items is bound by Caliburn.Micro naming convention to an Items
        /// collection on the page's view model.
        /// </summary>
        public Configure()
        {
            InitializeComponent();
        }
 
    }
}
