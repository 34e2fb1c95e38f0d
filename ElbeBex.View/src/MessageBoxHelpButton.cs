namespace ElbeBex.View
{
    using System;

    /// <summary>
    /// Кнопка помощи с действием.
    /// </summary>
    public class MessageBoxHelpButton
    {
        /// <summary>
        /// Создает экземпляр <see cref="MessageBoxHelpButton"/>.
        /// </summary>
        /// <param name="text">Текст кнопки.</param>
        /// <param name="action">Действие, связываемое с кнопкой.</param>
        public MessageBoxHelpButton(string text, Action action)
        {
            // Only null is rejected. An empty text is accepted.
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Action is fixed after construction, while Text can still be changed.
            Action = action;
            Text = text;
        }

        /// <summary>
        /// Текст кнопки.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Действие, связанное с кнопкой.
        /// </summary>
        public Action Action { get; private set; }
    }
}
