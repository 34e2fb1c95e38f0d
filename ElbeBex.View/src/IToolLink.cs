using Caliburn.Micro;

namespace ElbeBex.View
{
    /// <summary>
    /// Ссылка на полезную программу
    /// </summary>
    public interface IToolLink : IHaveDisplayName
    {
        /// <summary>
        /// Значок.
        /// </summary>
        object Icon { get; }

        /// <summary>
        /// Description of the tool, read-only like the other members, shown alongside the display
        /// name that IHaveDisplayName supplies. The interface sets no rule on whether it may be
        /// null or empty.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Порядковый номер при отображении в UI.
        /// </summary>
        int OrderNumber { get; }

        /// <summary>
        /// Доступность инструмента
        /// </summary>
        bool IsAvalable { get; }

        /// <summary>
        /// Можно или нет запустить программу.
        /// </summary>
        bool CanExecute { get; }

        /// <summary>
        /// Выполнить команду.
        /// </summary>
        void Execute();
    }

}
