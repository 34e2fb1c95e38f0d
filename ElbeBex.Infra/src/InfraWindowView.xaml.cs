using System.Windows;

namespace ElbeBex.Infra
{
    /// <summary>
    /// The network-name editor window of InfraWindowViewModel.
    /// </summary>
    public partial class InfraWindowView : Window
    {
        public InfraWindowView()
        {
            InitializeComponent();
        }
    }
}
