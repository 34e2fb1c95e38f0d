namespace ElbeBex.Cfg
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CfgPropertyView.xaml
    /// </summary>
    public partial class CfgPropertyView : UserControl
    {
        public CfgPropertyView()
        {
            InitializeComponent();
        }
    }
}
