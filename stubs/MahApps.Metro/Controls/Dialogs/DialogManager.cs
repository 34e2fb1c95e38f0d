// Stand-in for MahApps.Metro.Controls.Dialogs.DialogManager: ShowProgressAsync shows a plain
// progress window owned by the given MetroWindow and hands back its controller.
using System.Threading.Tasks;

namespace MahApps.Metro.Controls.Dialogs
{
    public static class DialogManager
    {
        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message)
        {
            return window.Dispatcher.InvokeAsync(() =>
            {
                return new ProgressDialogController(window, title, message);
            }).Task;
        }
    }
}
