namespace ElbeBex.Cfg
{
    using MahApps.Metro.Controls;

    /// <summary>
    /// Interaction logic for CfgDumpWindowView.xaml
    /// </summary>
    public partial class CfgDumpWindowView : MetroWindow
    {
        public CfgDumpWindowView()
        {
            InitializeComponent();
        }
    }
}
