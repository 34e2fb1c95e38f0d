namespace ElbeBex.Cpx
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DirectionView.xaml
    /// </summary>
    public partial class DirectionView : UserControl
    {
        public DirectionView()
        {
            this.InitializeComponent();
        }
    }
}
