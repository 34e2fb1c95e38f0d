namespace ElbeBex.Cpx
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ComplexConfigView.xaml
    /// </summary>
    public partial class ComplexConfigView : UserControl
    {
        /// <summary>
        /// Loads ComplexConfigView.xaml; its TextBox names bind to the view model's delay
        /// properties by convention.
        /// </summary>
        public ComplexConfigView()
        {
            this.InitializeComponent();
        }
    }
}
