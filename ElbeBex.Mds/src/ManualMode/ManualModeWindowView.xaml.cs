using System.Windows.Controls;


namespace ElbeBex.Mds.ManualMode
{
    /// <summary>
    /// Логика взаимодействия для ManualModeWindowView.xaml
    /// </summary>
    public partial class ManualModeWindowView
    {
        public ManualModeWindowView()
        {
            // Loads the XAML; named elements such as ContentRow exist only after this call.
            InitializeComponent();
        }
    }
}
