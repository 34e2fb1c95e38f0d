namespace ElbeBex.View
{
    using System.Collections.Generic;
    using System.Linq;

    using Caliburn.Micro;

    /// <summary>
    /// ViewModel окна сообщения: текст, значок, кнопки и, при наличии, дополнительная информация и кнопка помощи.
    /// </summary>
    public class MessageBoxViewModel : Screen
    {
        /// <summary>
        /// Создает экземпляр <see cref="MessageBoxViewModel"/>.
        /// </summary>
        public MessageBoxViewModel(string caption, string message, MessageBoxIconType iconType, string details, MessageBoxHelpButton helpButton, IEnumerable<MessageBoxButton> buttons)
        {
            DisplayName = caption;
            Message = message;
            IconType = iconType;
            Details = details;
            HelpButton = helpButton;
            Buttons = buttons.ToArray();
        }

        /// <summary>
        /// Текст сообщения.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Тип значка.
        /// </summary>
        public MessageBoxIconType IconType { get; private set; }

        /// <summary>
        /// Дополнительная информация (например, об исключении).
        /// </summary>
        public string Details { get; private set; }

        /// <summary>
        /// Есть ли дополнительная информация.
        /// </summary>
        public bool HasDetails => !string.IsNullOrEmpty(Details);

        /// <summary>
        /// Кнопка помощи.
        /// </summary>
        public MessageBoxHelpButton HelpButton { get; private set; }

        /// <summary>
        /// Есть ли кнопка помощи.
        /// </summary>
        public bool HasHelpButton => HelpButton != null;

        /// <summary>
        /// Кнопки.
        /// </summary>
        public MessageBoxButton[] Buttons { get; private set; }

        /// <summary>
        /// Кнопка, которой закрыто окно; null, если окно закрыто иначе.
        /// </summary>
        public MessageBoxButton SelectedButton { get; private set; }

        /// <summary>
        /// Закрывает окно с результатом кнопки.
        /// </summary>
        public void Select(MessageBoxButton button)
        {
            SelectedButton = button;
            TryClose(true);
        }

        /// <summary>
        /// Выполняет действие кнопки помощи; окно остается открытым.
        /// </summary>
        public void Help()
        {
            HelpButton?.Action();
        }
    }
}
