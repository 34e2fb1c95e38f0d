using System;

namespace ElbeBex.Core
{
    /// <summary>
    /// Интерфейс сервиса авторизации пользователей
    /// </summary>
    public interface IAuthService : IDisposable
    {
        /// <summary>
        /// Информация о текущем пользователе
        /// </summary>
        UserInfo CurrentUser { get; }
        /// <summary>
        /// Поток уведомлений об установе нового пользвателя как текущего
        /// </summary>
        IObservable<UserInfo> OnUserChanged { get; }
        /// <summary>
        /// Поток расширенных уведомлений об установе нового пользвателя как текущего
        /// </summary>
        IObservable<UserChangedEvent> OnUserChangedEx { get; }

        /// <summary>
        /// Метод получения доступа ко всем доступным пользователям
        /// </summary>
        /// <returns> Массив описаний пользователей <see cref="UserInfo"/></returns>
        UserInfo[] GetAllUsers();
        /// <summary>
        /// Метод получения содержимого разделов прав
        /// </summary>
        /// <returns> Массив описаний прав <see cref="UserPermission"/></returns>
        UserPermission[] GetPermissions();
        /// <summary>
        /// Метод входа в систему пользователя
        /// </summary>
        /// <param name="userName"> Имя пользователя </param>
        /// <param name="password"> Пароль пользователя </param>
        void Login(string userName, string password);
        /// <summary>
        /// Метод входа в систему пользователя без проверки пароля
        /// </summary>
        /// <param name="userName"> Имя пользователя </param>
        void ForceLogin(string userName);
        /// <summary>
        /// Метод выхода из системы пользователя
        /// </summary>
        void Logout();
        /// <summary>
        /// Метод создания и возврата нового пользователя
        /// </summary>
        UserInfo CreateNewUser();

        /// <summary>
        /// True when the current user holds the named permission.
        /// </summary>
        bool Accept(string permissionName);

        /// <summary>
        /// UpdateUser replaces stored data for an existing user; AddUser creates one with a
        /// password.
        /// </summary>
        void UpdateUser(UserInfo userInfo);
        void RemoveUser(string userName);

        void AddUser(UserInfo info, string password);

        /// <summary>
        /// Sets a new password with no check of the old one, unlike
        /// IUserManager.ChangeUserPassword.
        /// </summary>
        void ChangeUserPassword(string userName, string password);
    }
}
