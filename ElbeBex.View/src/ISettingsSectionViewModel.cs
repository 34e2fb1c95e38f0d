namespace ElbeBex.View
{
    using Caliburn.Micro;

    /// <summary>
    /// Специальные секции настроек приложения
    /// </summary>
    public interface ISettingsSectionViewModel : IScreen, IGuardClose
    {
        /// <summary>
        /// Порядковый номер в списке.
        /// </summary>
        int OrderIndex { get; }

        /// <summary>
        /// Идентификатор секции настроек.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Признак, указывающий, что данная секции сейчас доступна пользователю (например, она активна -
        /// для этого приложения, под заручшим конфигурации и т.п.)
        /// </summary>
        bool IsAvalable { get; }

        /// <summary>
        /// Сохранить настройки.
        /// </summary>
        System.Threading.Tasks.Task SaveSettings();
    }
}
