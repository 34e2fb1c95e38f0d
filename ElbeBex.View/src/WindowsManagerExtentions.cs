/*
 * Extensions on Caliburn.Micro's IWindowManager that build a dialog view-model, show it modally on
 * the UI thread and turn the way it was closed into a plain result. Every message-box variant goes
 * through ShowMessageBoxCore, which returns the chosen button only when the dialog closed with
 * true. The public wrappers then map that button to bool, bool? or TResult, and map any other
 * close to false, null or default. File, folder and selection dialogs are set up on the calling
 * thread, shown inside Execute.OnUIThread, and their captured result is read afterwards.
 */
namespace ElbeBex.View
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;

    using Caliburn.Micro;

    using ElbeBex.Core;
    using ElbeBex.Core.Common;
    using ElbeBex.Core.Extentions;

    using Microsoft.Win32;

    /// <summary>
    /// Диалоги приложения поверх <see cref="IWindowManager"/>: сообщения, вопросы, выбор файлов и элементов,
    /// вход пользователя, настройки, "О программе" и возврат к главному окну.
    /// </summary>
    public static class WindowsManagerExtentions
    {
        #region Messages

        /// <summary>
        /// Показывает сообщение об ошибке; текст исключения выводится как дополнительная информация.
        /// </summary>
        public static void ShowError(this IWindowManager windowManager, string caption, string message, Exception exception = null)
        {
            // Only exception.Message reaches the details pane on this path, through ShowMessage;
            // ShowExceptionInfoDialog shows the whole exception text.
            ShowMessage(windowManager, caption, message, MessageBoxIconType.Error, exception);
        }

        /// <summary>
        /// Показывает предупреждение.
        /// </summary>
        public static void ShowWarning(this IWindowManager windowManager, string caption, string message, Exception exception = null)
        {
            ShowMessage(windowManager, caption, message, MessageBoxIconType.Warning, exception);
        }

        /// <summary>
        /// Показывает информационное сообщение.
        /// </summary>
        public static void ShowInfo(this IWindowManager windowManager, string caption, string message)
        {
            ShowMessage(windowManager, caption, message, MessageBoxIconType.Info, null);
        }

        /// <summary>
        /// Показывает сообщение об исключении со всеми сведениями о нем.
        /// </summary>
        public static void ShowExceptionInfoDialog(this IWindowManager windowManager, string message, Exception exception)
        {
            // Unlike ShowMessage, the full exception text (its ToString, with type, message and
            // stack trace) goes under the localized heading. A null exception gives null details,
            // so HasDetails is false and no details pane shows.
            var details = exception == null
                ? null
                : Properties.Resources.DialogServiceExtentios_ExceptionDialogText_Additional + Environment.NewLine + exception;
            // The caption is the exception's short type name, such as InvalidOperationException,
            // or empty when there is none. The single OK button carries true and is both default
            // and cancel, so Enter and Esc both close it; the returned button is ignored.
            windowManager.ShowMessageBoxCore(exception?.GetType().Name ?? string.Empty, message, MessageBoxIconType.Error, details, null,
                new MessageBoxButton(Properties.Resources.DialogServiceExtentios_OkButtonText_Ok, true, true, true));
        }

        /// <summary>
        /// Задает вопрос "Да/Нет"; true - пользователь ответил "Да".
        /// </summary>
        public static bool AskUserYesNo(this IWindowManager windowManager, string caption, string message, MessageBoxIconType iconType = MessageBoxIconType.Question, MessageBoxHelpButton helpButton = null)
        {
            // Yes carries true and answers Enter; No carries false and answers Esc. Comparing with
            // true turns the null from closing the window without a button into false.
            return windowManager.ShowMessageBox(caption, message, iconType, helpButton,
                       new MessageBoxButton(Properties.Resources.DialogServiceExtentios_YesButtonText_Yes, true, true, false),
                       new MessageBoxButton(Properties.Resources.DialogServiceExtentios_NoButtonText_No, false, false, true)) == true;
        }

        /// <summary>
        /// Задает вопрос "ОК/Отмена"; true - пользователь ответил "ОК".
        /// </summary>
        public static bool AskUserOkCancel(this IWindowManager windowManager, string caption, string message, MessageBoxIconType iconType = MessageBoxIconType.Question, MessageBoxHelpButton helpButton = null)
        {
            // OK carries true and is the default; Cancel carries false and takes Esc. Closing the
            // window without a button also yields false.
            return windowManager.ShowMessageBox(caption, message, iconType, helpButton,
                       new MessageBoxButton(Properties.Resources.DialogServiceExtentios_OkButtonText_Ok, true, true, false),
                       new MessageBoxButton(Properties.Resources.DialogServiceExtentios_CancelButtonText_Cancel, false, false, true)) == true;
        }

        /// <summary>
        /// Показывает сообщение с заданными кнопками; результат - результат нажатой кнопки (bool) или null, если окно
        /// закрыто без выбора.
        /// </summary>
        public static bool? ShowMessageBox(this IWindowManager windowManager, string caption, string message, MessageBoxIconType iconType, MessageBoxHelpButton helpButton, params MessageBoxButton[] buttons)
        {
            // Details are always null on this path, so no details pane is shown.
            var button = windowManager.ShowMessageBoxCore(caption, message, iconType, null, helpButton, buttons);
            // A button whose Result is not a bool (including a null Result) gives null, the same
            // as closing without choosing.
            return button?.Result as bool?;
        }

        /// <summary>
        /// Показывает сообщение с типизированными кнопками; результат - результат нажатой кнопки или default, если
        /// окно закрыто без выбора.
        /// </summary>
        public static TResult ShowMessageBox<TResult>(this IWindowManager windowManager, string caption, string message, MessageBoxIconType iconType, params MessageBoxButton<TResult>[] buttons)
        {
            // The typed buttons reach ShowMessageBoxCore as a MessageBoxButton[] through array
            // covariance, so the button handed back is one of them and the cast holds; a null
            // button passes the cast unchanged.
            var button = (MessageBoxButton<TResult>)windowManager.ShowMessageBoxCore(caption, message, iconType, null, null, buttons);
            // For a value-type TResult, default is its zero value, which looks the same as a
            // button that carries that value.
            return button == null ? default(TResult) : button.Result;
        }

        private static void ShowMessage(IWindowManager windowManager, string caption, string message, MessageBoxIconType iconType, Exception exception)
        {
            // A null exception means null details and no details pane; otherwise the localized
            // heading, a newline and the exception message.
            var details = exception == null
                ? null
                : Properties.Resources.DialogServiceExtentios_ExceptionDialogText_Additional + Environment.NewLine + exception.Message;
            windowManager.ShowMessageBoxCore(caption, message, iconType, details, null,
                new MessageBoxButton(Properties.Resources.DialogServiceExtentios_OkButtonText_Ok, true, true, true));
        }

        private static MessageBoxButton ShowMessageBoxCore(this IWindowManager windowManager, string caption, string message, MessageBoxIconType iconType, string details, MessageBoxHelpButton helpButton, params MessageBoxButton[] buttons)
        {
            // The view-model copies the buttons with ToArray, so it does not keep the caller's
            // params array.
            var viewModel = new MessageBoxViewModel(caption, message, iconType, details, helpButton, buttons);
            // MessageBoxViewModel.Select sets SelectedButton and calls TryClose(true). Closing the
            // window by its frame gives a non-true result, and then this returns null.
            return ShowDialogOnUIThread(windowManager, viewModel) == true ? viewModel.SelectedButton : null;
        }

        /// <summary>
        /// Dialogs are asked for from background tasks too; the window is always made on the UI thread.
        /// </summary>
        private static bool? ShowDialogOnUIThread(IWindowManager windowManager, object viewModel)
        {
            bool? result = null;
            // Caliburn's Execute.OnUIThread runs the action synchronously, and ShowDialog blocks
            // until the modal window closes, so result is already filled when it is returned.
            Execute.OnUIThread(() => result = windowManager.ShowDialog(viewModel));
            return result;
        }

        #endregion

        #region Files

        /// <summary>
        /// Диалог сохранения файла; путь к файлу или null, если выбор отменен.
        /// </summary>
        public static string ShowSaveFileDialog(this IWindowManager windowManager, string title, string defaultExt = null, string filter = null, string initialDirectory = null, string defaultFileName = null)
        {
            // The dialog is created on the calling thread and only shown on the UI thread below. A
            // defaultExt of "*.csv" is trimmed to ".csv", which AddExtension appends when the
            // typed name has none; OverwritePrompt asks before an existing file is replaced.
            var dialog = new SaveFileDialog
            {
                Title = title ?? string.Empty,
                // Callers give the extension as a mask ("*.csv").
                DefaultExt = defaultExt?.TrimStart('*') ?? string.Empty,
                AddExtension = true,
                OverwritePrompt = true,
                FileName = defaultFileName ?? string.Empty
            };
            // Filter and InitialDirectory keep the dialog's own defaults unless a non-empty value
            // is given.
            if (!filter.IsNullOrEmpty())
            {
                dialog.Filter = filter;
            }

            if (!initialDirectory.IsNullOrEmpty())
            {
                dialog.InitialDirectory = initialDirectory;
            }

            string path = null;
            // ShowDialog returns true only when the choice is confirmed, so a cancel leaves path
            // null; the closure fills path before the synchronous UI-thread call returns.
            Execute.OnUIThread(() => path = dialog.ShowDialog() == true ? dialog.FileName : null);
            return path;
        }

        /// <summary>
        /// Диалог открытия файла; путь к файлу или null, если выбор отменен.
        /// </summary>
        public static string ShowOpenFileDialog(this IWindowManager windowManager, string title, string filter = null, string initialDirectory = null)
        {
            // CheckFileExists makes the dialog reject names of files that do not exist, and with
            // Multiselect off FileName holds a single path.
            var dialog = new OpenFileDialog
            {
                Title = title ?? string.Empty,
                CheckFileExists = true,
                Multiselect = false
            };
            if (!filter.IsNullOrEmpty())
            {
                dialog.Filter = filter;
            }

            if (!initialDirectory.IsNullOrEmpty())
            {
                dialog.InitialDirectory = initialDirectory;
            }

            string path = null;
            Execute.OnUIThread(() => path = dialog.ShowDialog() == true ? dialog.FileName : null);
            return path;
        }

        /// <summary>
        /// Диалог выбора каталога; путь к каталогу или null, если выбор отменен.
        /// </summary>
        public static string ShowSelectFolderDialog(this IWindowManager windowManager, string title, string selectedPath = null)
        {
            // The WPF folder picker from Microsoft.Win32. selectedPath only sets the folder the
            // dialog starts in.
            var dialog = new OpenFolderDialog
            {
                Title = title ?? string.Empty,
                Multiselect = false
            };
            if (!selectedPath.IsNullOrEmpty())
            {
                dialog.InitialDirectory = selectedPath;
            }

            string path = null;
            // The chosen folder comes from FolderName, not FileName.
            Execute.OnUIThread(() => path = dialog.ShowDialog() == true ? dialog.FolderName : null);
            return path;
        }

        #endregion

        #region Selection

        /// <summary>
        /// Диалог выбора одного элемента; выбранный элемент или null, если выбор отменен.
        /// </summary>
        public static SelectItemModel ShowSelectOneDialog(this IWindowManager windowManager, string caption, string message, string okButtonText, string cancelButtonText, params SelectItemModel[] items)
        {
            var viewModel = new SelectItemDialogViewModel
            {
                DisplayName = caption,
                Message = message,
                OkButtonText = okButtonText,
                CancelButtonText = cancelButtonText
            };
            // Each SelectItemModel is wrapped in a SelectItemViewModel in the given order; with no
            // items the list is empty.
            viewModel.Items.AddRange(items.Select(a => new SelectItemViewModel(a)));
            // Selected is read only after an OK close (true); a cancel or closing the window
            // returns null.
            return ShowDialogOnUIThread(windowManager, viewModel) == true ? viewModel.Selected : null;
        }

        /// <summary>
        /// Диалог выбора нескольких элементов; отмеченные элементы или null, если выбор отменен.
        /// </summary>
        public static IEnumerable<SelectItemModel> ShowSelectManyDialog(this IWindowManager windowManager, string caption, string message, string okButtonText, string cancelButtonText, params SelectItemModel[] items)
        {
            var viewModel = new SelectManyItemsDialogViewModel
            {
                DisplayName = caption,
                Message = message,
                OkButtonText = okButtonText,
                CancelButtonText = cancelButtonText
            };
            viewModel.Items.AddRange(items.Select(a => new SelectItemViewModel(a)));
            // A cancel or closing the window gives null; otherwise the view-model's SelectedItems
            // is returned as it is.
            return ShowDialogOnUIThread(windowManager, viewModel) == true ? viewModel.SelectedItems : null;
        }

        /// <summary>
        /// Диалог изменения порогов; новые пороги или null, если изменение отменено.
        /// </summary>
        public static RttLimits ShowEditLimitDialog(this IWindowManager windowManager, string displayName, string message, RttLimits limits)
        {
            // Null limits leave Min, Avg and Max at 0 in the dialog.
            var viewModel = new EditLimitDialogViewModel(displayName, message, limits);
            // Save sets Result just before TryClose(true), and Cancel clears it, so only a
            // confirmed dialog returns new limits.
            return ShowDialogOnUIThread(windowManager, viewModel) == true ? viewModel.Result : null;
        }

        #endregion

        #region Application windows

        /// <summary>
        /// Окно настроек; sectionId - раздел, открываемый первым.
        /// </summary>
        public static void ShowSettingsDialog(this IWindowManager windowManager, string sectionId = null)
        {
            // The view-model comes from the IoC container, so whether it is shared or new on each
            // call depends on its registration.
            var viewModel = IoC.Get<SettingsWindowViewModel>();
            if (sectionId != null)
            {
                // An id that matches no section sets SelectedItem to null instead of keeping the
                // current selection.
                viewModel.SelectedItem = viewModel.Items.FirstOrDefault(a => a.Id == sectionId);
            }

            // The dialog result is ignored; the settings view-model handles its own saving or
            // discarding.
            ShowDialogOnUIThread(windowManager, viewModel);
        }

        /// <summary>
        /// Окно "О программе"; результат - действие, выбранное пользователем.
        /// </summary>
        public static AboutBoxResult ShowAboutBox(this IWindowManager windowManager)
        {
            var appInfo = IoC.Get<IAppInfo>();
            var viewModel = IoC.Get<AboutBoxViewModel>();
            viewModel.DisplayName = Properties.Resources.AboutBoxView_Title;
            viewModel.AppName = appInfo.AppTitle;
            viewModel.AppVersion = appInfo.CurrentVersion;
            viewModel.BuildDate = appInfo.BuildDate;
            // The build-date row is visible only when the build date has text.
            viewModel.IsBuildDateVisible = !appInfo.BuildDate.IsNullOrEmpty();
            viewModel.UddbVersion = appInfo.UdbbInfo;
            viewModel.UddbBuildDate = appInfo.UddbBuildDate;
            viewModel.AppAbout = appInfo.AppAbout;

            // Any close other than a confirming one counts as AboutBoxResult.Ok.
            return ShowDialogOnUIThread(windowManager, viewModel) == true ? viewModel.DialogResult : AboutBoxResult.Ok;
        }

        /// <summary>
        /// Заставка запуска, заполненная сведениями о приложении; закрывается вызовом TryClose.
        /// </summary>
        public static ISplashScreen ShowSplashScreen(this IWindowManager windowManager)
        {
            var appInfo = IoC.Get<IAppInfo>();
            var splash = IoC.Get<ISplashScreen>();
            splash.Icon = appInfo.AppIcon;
            splash.AppTitle = appInfo.AppTitle;
            splash.AppSubTitle = appInfo.AppSubTitle;
            splash.OrganizationName = appInfo.Organization;
            // FormatWith inserts the app owner into the localized rights text.
            splash.AllRightReserved = Properties.Resources.WindowsService_ShowSplashScreen_AllRightReserved.FormatWith(appInfo.AppOwner);
            splash.Version = appInfo.CurrentVersion;
            // ShowWindow is not modal, so this returns at once and the caller must close the
            // returned splash.
            Execute.OnUIThread(() => windowManager.ShowWindow(splash));
            return splash;
        }

        /// <summary>
        /// Диалог входа пользователя.
        /// </summary>
        public static void OpenLoginDialog(this IWindowManager windowManager)
        {
            // On a wrong name or password the login view-model keeps the window open with an
            // error, so this returns only after a successful login or a cancel; the outcome is not
            // reported.
            ShowDialogOnUIThread(windowManager, new LoginDialogViewModel(IoC.Get<IAuthService>()));
        }

        /// <summary>
        /// Возвращает пользователя к главному окну: восстанавливает и активирует его.
        /// </summary>
        public static void BackToShell(this IWindowManager windowManager)
        {
            Execute.OnUIThread(() =>
            {
                // The window whose DataContext is an IShellView comes first, then MainWindow.
                // Without a current Application both give null and nothing happens.
                var shell = Application.Current?.Windows.OfType<Window>().FirstOrDefault(a => a.DataContext is IShellView)
                            ?? Application.Current?.MainWindow;
                if (shell == null)
                {
                    return;
                }

                // Show, restore and then Activate, in this order, so that activation applies to a
                // visible window in its normal state.
                if (!shell.IsVisible)
                {
                    shell.Show();
                }

                if (shell.WindowState == WindowState.Minimized)
                {
                    shell.WindowState = WindowState.Normal;
                }

                shell.Activate();
            });
        }

        /// <summary>
        /// Открывает (true) или закрывает (false) окно консоли приложения.
        /// </summary>
        public static void OpenConsole(bool isOpen)
        {
            if (isOpen)
            {
                // A console that is already attached (GetConsoleWindow is non-zero) is left alone;
                // if AllocConsole fails, nothing else changes.
                if (GetConsoleWindow() != IntPtr.Zero || !AllocConsole())
                {
                    return;
                }

                // The new console gets fresh standard streams.
                Console.SetOut(new System.IO.StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
                // AutoFlush makes each Console write appear at once instead of waiting in the
                // writer's buffer.
                Console.SetError(new System.IO.StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
            }
            else if (GetConsoleWindow() != IntPtr.Zero)
            {
                // Detaches only when a console is attached, so closing twice does nothing.
                FreeConsole();
            }
        }

        /// <summary>
        /// Win32 AllocConsole gives the process a new console and fails if one is already attached;
        /// SetLastError keeps the error code readable through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeConsole();

        /// <summary>
        /// Returns the handle of the attached console window, or IntPtr.Zero when there is none.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        #endregion
    }
}
