namespace ElbeBex.Cpx
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ComplexView.xaml
    /// </summary>
    public partial class ComplexView : UserControl
    {
        /// <summary>
        /// Loads ComplexView.xaml for ComplexViewModel.
        /// </summary>
        public ComplexView()
        {
            this.InitializeComponent();
        }
    }
}
