namespace ElbeBex.Cpx
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for KitView.xaml
    /// </summary>
    public partial class KitView : UserControl
    {
        public KitView()
        {
            this.InitializeComponent();
        }
    }
}
