namespace ElbeBex.View
{
    /// <summary>
    /// Кнопка MessageBox с нетипизированным результатом.
    /// </summary>
    public class MessageBoxButton
    {
        /// <summary>
        /// Создает экземпляр <see cref="MessageBoxButton"/>.
        /// </summary>
        /// <param name="text">Текст кнопки.</param>
        /// <param name="result">Результат, связываемый с кнопкой.</param>
        /// <param name="isDefault">Является ли кнопкой по умолчанию?</param>
        /// <param name="isCancel">Является ли кнопкой отмены?</param>
        public MessageBoxButton(string text, object result = null, bool isDefault = false, bool isCancel = false)
        {
            Text = text;
            Result = result;
            IsDefault = isDefault;
            IsCancel = isCancel;
        }

        /// <summary>
        /// Текст кнопки.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Связанный с кнопкой результат.
        /// </summary>
        public object Result { get; private set; }

        /// <summary>
        /// Кнопка по умолчанию (Enter).
        /// </summary>
        public bool IsDefault { get; private set; }

        /// <summary>
        /// Кнопка отмены (Esc).
        /// </summary>
        public bool IsCancel { get; private set; }
    }
}
