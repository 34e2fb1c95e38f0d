namespace ElbeBex.View
{
    using System;
    using System.Security.Authentication;

    using Caliburn.Micro;

    using ElbeBex.Core;

    /// <summary>
    /// ViewModel диалога входа пользователя.
    /// </summary>
    public class LoginDialogViewModel : Screen
    {
        private readonly IAuthService _authService;

        private string _userName;

        private string _password;

        private string _errorMessage;

        /// <summary>
        /// Создает экземпляр <see cref="LoginDialogViewModel"/>.
        /// </summary>
        public LoginDialogViewModel(IAuthService authService)
        {
            _authService = authService;
            DisplayName = Properties.Resources.WindowsManagerExtentions_OpenLoginDialog_Authorization;
        }

        /// <summary>
        /// Имя пользователя.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (value == _userName) return;
                _userName = value;
                NotifyOfPropertyChange(() => UserName);
            }
        }

        /// <summary>
        /// Пароль.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                if (value == _password) return;
                _password = value;
                NotifyOfPropertyChange(() => Password);
            }
        }

        /// <summary>
        /// Текст ошибки последней попытки входа.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set
            {
                if (value == _errorMessage) return;
                _errorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }

        /// <summary>
        /// Входит под введенным пользователем; при ошибке окно остается открытым с текстом ошибки.
        /// </summary>
        public void LogIn()
        {
            try
            {
                _authService.Login(UserName, Password ?? string.Empty);
            }
            catch (ArgumentException)
            {
                // The auth service throws ArgumentException for an unknown user name.
                ErrorMessage = Properties.Resources.WindowsManagerExtentions_OpenLoginDialog_Invalid_Username;
                return;
            }
            catch (AuthenticationException)
            {
                ErrorMessage = Properties.Resources.WindowsManagerExtentions_OpenLoginDialog_Invalid_Password;
                return;
            }

            ErrorMessage = null;
            TryClose(true);
        }

        /// <summary>
        /// Закрывает диалог без входа.
        /// </summary>
        public void Cancel()
        {
            TryClose(false);
        }
    }
}
