using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    /// <summary>
    /// Логика взаимодействия для RdfExportView.xaml
    /// </summary>
    public partial class RdfExportView : UserControl
    {
        public RdfExportView()
        {
            // Builds the element tree from RdfExportView.xaml; the named buttons and Items list
            // exist only after this call.
            InitializeComponent();
        }
    }
}
