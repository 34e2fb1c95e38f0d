using System.Windows.Controls;

namespace ElbeBex.Diag
{
    /// <summary>
    /// Plain view of SettingsViewModel.
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
