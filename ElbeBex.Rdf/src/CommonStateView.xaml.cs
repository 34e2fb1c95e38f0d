namespace ElbeBex.Rdf
{
    /// <summary>
    /// Логика взаимодействия для CommonStateView.xaml
    /// </summary>
    public partial class CommonStateView
    {
        public CommonStateView()
        {
            // Loads CommonStateView.xaml, which creates the SwitchSound button declared there.
            InitializeComponent();
        }
    }
}
