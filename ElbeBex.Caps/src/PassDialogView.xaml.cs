using System.Windows;

namespace ElbeBex.Caps
{
    /// <summary>
    /// The password prompt; a password box does not bind, so its text is handed to the model here.
    /// </summary>
    public partial class PassDialogView : Window
    {
        public PassDialogView()
        {
            InitializeComponent();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var model = DataContext as PassDialogViewModel;
            if (model != null)
                model.Password = PasswordBox.Password;
        }
    }
}
