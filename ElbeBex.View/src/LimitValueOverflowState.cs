namespace ElbeBex.View
{
    /// <summary>
    /// Состояние превышения предупредительного предела.
    /// </summary>
    public enum LimitValueOverflowState
    {
        /// <summary>
        /// Неизвестно
        /// </summary>
        Unknown,
        /// <summary>
        /// Предупреждение, что значения меньше верхнего предела.
        /// </summary>
        Warning,
        /// <summary>
        /// Ошибка - значения больше верхнего предела.
        /// </summary>
        Error,
        /// <summary>
        /// Норма - значения меньше верхнего и нижнего пределов.
        /// </summary>
        Normal
    }
}
