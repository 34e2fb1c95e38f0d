namespace ElbeBex.View
{
    /// <summary>
    /// Кнопка MessageBox.
    /// </summary>
    public class MessageBoxButton<TResult> : MessageBoxButton
    {
        /// <summary>
        /// Создает экземпляр <see cref="MessageBoxButton{TResult}"/>.
        /// </summary>
        /// <param name="text">Текст кнопки.</param>
        /// <param name="result">Результат, связываемый с кнопкой.</param>
        /// <param name="isDefault">Является ли кнопкой по умолчанию?</param>
        /// <param name="isCancel">Является ли кнопкой отмены?</param>
        public MessageBoxButton(string text, TResult result = default(TResult), bool isDefault = false, bool isCancel = false)
            : base(text, result, isDefault, isCancel)
        {
        }

        /// <summary>
        /// Связанный с кнопкой результат.
        /// </summary>
        public new TResult Result
        {
            // This is a typed view of the base result. Without a result argument it holds
            // default(TResult).
            get { return (TResult)base.Result; }
        }
    }
}
