namespace ElbeBex.View
{
    using System;
    using Caliburn.Micro;
    using System.Windows.Media;

    /// <summary>
    /// Интерфейс заглушки, которая показывается при запуске программы.
    /// </summary>
    public interface ISplashScreen : IClose
    {
        /// <summary>
        /// Иконка
        /// </summary>
        ImageSource Icon { get; set; }

        /// <summary>
        /// Заголовок приложения
        /// </summary>
        string AppTitle { get; set; }

        /// <summary>
        /// Подзаголовок приложения
        /// </summary>
        string AppSubTitle { get; set; }


        /// <summary>
        /// Имя организации, разработавшей приложение
        /// </summary>
        string OrganizationName { get; set; }

        /// <summary>
        /// Текст с сообщением.
        /// </summary>
        string Message { get; set; }

        /// <summary>
        /// Все права зарезервированы, (c), etc.
        /// </summary>
        string AllRightReserved { get; set; }

        /// <summary>
        /// Версия
        /// </summary>
        string Version { get; set; }

        /// <summary>
        /// Признак отладки.
        /// </summary>
        bool IsDebugMode { get; set; }
    }
}
