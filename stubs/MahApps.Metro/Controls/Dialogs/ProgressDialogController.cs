// Stand-in for MahApps.Metro.Controls.Dialogs.ProgressDialogController: drives a plain progress
// window (title, message, progress bar). Its members may be called from any thread; each change is
// made on the window's dispatcher.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public class ProgressDialogController
    {
        private readonly Window _window;
        private readonly TextBlock _message;
        private readonly ProgressBar _progress;

        internal ProgressDialogController(Window owner, string title, string message)
        {
            _message = new TextBlock { Text = message, Margin = new Thickness(0, 0, 0, 8), TextWrapping = TextWrapping.Wrap };
            _progress = new ProgressBar { Minimum = 0, Maximum = 1, Height = 16 };
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(_message);
            panel.Children.Add(_progress);

            // A separate top-level window, unlike MahApps' overlay dialog inside the MetroWindow.
            // With no visible owner it is centred on the screen and left unowned, since WPF will
            // not accept an unshown window as Owner.
            _window = new Window
            {
                Title = title,
                Content = panel,
                Width = 400,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = owner != null && owner.IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                Owner = owner != null && owner.IsVisible ? owner : null
            };
            _window.Closed += (s, e) => IsOpen = false;
            _window.Show();
            IsOpen = true;
        }

        public bool IsOpen { get; private set; }

        public double Maximum
        {
            get => _progress.Dispatcher.Invoke(() => _progress.Maximum);
            set => OnUi(() => _progress.Maximum = value);
        }

        public void SetMessage(string message)
        {
            OnUi(() => _message.Text = message);
        }

        public void SetProgress(double value)
        {
            OnUi(() => _progress.Value = value);
        }

        public Task CloseAsync()
        {
            return _window.Dispatcher.InvokeAsync(() =>
            {
                if (IsOpen)
                    _window.Close();
            }).Task;
        }

        private void OnUi(Action action)
        {
            if (_window.Dispatcher.CheckAccess())
                action();
            else
                _window.Dispatcher.BeginInvoke(action);
        }
    }
}
