// Stand-in for Caliburn.Micro 3 (WPF platform): points the core's UI-thread helpers at the WPF dispatcher
// and lets a screen without a conductor close the windows of its views.
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// Caliburn.Micro closes a view only through the view's own Close method or IsOpen property.
    /// Here the window holding the view is found with Window.GetWindow, so a view inside a window
    /// closes that window.
    /// </summary>
    internal static class PlatformSetup
    {
        private static bool _installed;

        public static void Install()
        {
            if (_installed)
                return;
            _installed = true;
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            var inDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
            Execute.InDesignModeHook = () => inDesignMode;
            Execute.OnUIThreadHook = action =>
            {
                if (dispatcher.CheckAccess())
                    action();
                else
                    dispatcher.Invoke(action);
            };
            Execute.BeginOnUIThreadHook = action => dispatcher.BeginInvoke(action);
            Execute.OnUIThreadAsyncHook = action => dispatcher.CheckAccess()
                ? RunInline(action)
                : dispatcher.InvokeAsync(action).Task;
            Screen.CloseViews = CloseViews;
        }

        private static Task RunInline(Action action)
        {
            action();
            return Task.CompletedTask;
        }

        private static void CloseViews(Screen screen, bool? dialogResult)
        {
            Execute.OnUIThread(() =>
            {
                foreach (var view in screen.AttachedViews.OfType<DependencyObject>().ToList())
                {
                    var window = view as Window ?? Window.GetWindow(view);
                    if (window == null)
                        continue;
                    if (WindowManager.IsDialog(window) && dialogResult != null)
                        window.DialogResult = dialogResult;
                    else
                        window.Close();
                    return;
                }
            });
        }
    }
}
