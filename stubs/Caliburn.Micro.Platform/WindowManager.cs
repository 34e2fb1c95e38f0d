// Stand-in for Caliburn.Micro 3 (WPF platform): WindowManager. It finds the view of a view model by the
// naming convention, binds it, puts it in a window and shows it. The window activates the view model,
// asks its CanClose before closing and closes (deactivates) it when the window closes.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public class WindowManager : IWindowManager
    {
        private static readonly ConditionalWeakTable<Window, object> Dialogs = new ConditionalWeakTable<Window, object>();

        public WindowManager()
        {
            PlatformSetup.Install();
        }

        internal static bool IsDialog(Window window) => Dialogs.TryGetValue(window, out _);

        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, true, context, settings);
            Dialogs.AddOrUpdate(window, null);
            return window.ShowDialog();
        }

        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, context, settings).Show();
        }

        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel, context);
            // A view that is itself a Window gets no owner here; Caliburn.Micro gives such a
            // window the inferred owner when shown as a dialog.
            var window = view as Window;
            if (window == null)
            {
                window = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
                // Only the active window is taken as owner; Caliburn.Micro falls back to the main
                // window when none is active.
                var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
                if (owner != null && owner != window)
                {
                    window.Owner = owner;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
            ViewLocator.Bind(rootModel, view, context);
            if (rootModel is IHaveDisplayName && string.IsNullOrEmpty(window.Title)
                && BindingOperations.GetBindingBase(window, Window.TitleProperty) == null)
                window.SetBinding(Window.TitleProperty, new Binding("DisplayName"));
            if (settings != null)
                foreach (var pair in settings)
                    window.GetType().GetProperty(pair.Key)?.SetValue(window, pair.Value);
            new WindowConductor(rootModel, window);
            return window;
        }

        /// <summary>Ties the life of the view model to its window.</summary>
        private sealed class WindowConductor
        {
            private readonly object _model;
            private readonly Window _window;
            private bool _closeConfirmed;
            private bool _windowClosed;
            private bool? _pendingDialogResult;

            public WindowConductor(object model, Window window)
            {
                _model = model;
                _window = window;
                (model as IActivate)?.Activate();
                if (model is IDeactivate deactivate)
                    deactivate.Deactivated += OnModelDeactivated;
                if (model is IGuardClose)
                    window.Closing += OnWindowClosing;
                window.Closed += OnWindowClosed;
            }

            private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
            {
                if (e.Cancel || _closeConfirmed)
                    return;
                var synchronous = true;
                bool? answer = null;
                _pendingDialogResult = IsDialog(_window) ? _window.DialogResult : null;
                ((IGuardClose)_model).CanClose(canClose =>
                {
                    if (synchronous)
                    {
                        answer = canClose;
                        return;
                    }
                    if (!canClose)
                        return;
                    _closeConfirmed = true;
                    Execute.OnUIThread(() =>
                    {
                        if (IsDialog(_window) && _pendingDialogResult != null)
                            _window.DialogResult = _pendingDialogResult;
                        else
                            _window.Close();
                    });
                });
                synchronous = false;
                e.Cancel = answer != true;
            }

            private void OnWindowClosed(object sender, System.EventArgs e)
            {
                _windowClosed = true;
                _window.Closing -= OnWindowClosing;
                if (_model is IDeactivate deactivate)
                {
                    deactivate.Deactivated -= OnModelDeactivated;
                    deactivate.Deactivate(true);
                }
            }

            private void OnModelDeactivated(object sender, DeactivationEventArgs e)
            {
                if (!e.WasClosed || _windowClosed)
                    return;
                ((IDeactivate)_model).Deactivated -= OnModelDeactivated;
                _closeConfirmed = true;
                _window.Close();
            }
        }
    }
}
