namespace ElbeBex.View
{
    using Caliburn.Micro;

    using ElbeBex.Core.Common;

    /// <summary>
    /// ViewModel диалога изменения порогов (минимум, средний, максимум).
    /// </summary>
    public class EditLimitDialogViewModel : Screen
    {
        /// <summary>
        /// Создает экземпляр <see cref="EditLimitDialogViewModel"/>.
        /// </summary>
        public EditLimitDialogViewModel(string displayName, string message, RttLimits limits)
        {
            DisplayName = displayName;
            Message = message;
            if (limits != null)
            {
                Min = limits.Min;
                Avg = limits.Avg;
                Max = limits.Max;
            }
        }

        /// <summary>
        /// Текст сообщения.
        /// </summary>
        public string Message { get; private set; }

        public double Min { get; set; }

        public double Avg { get; set; }

        public double Max { get; set; }

        /// <summary>
        /// Введенные пороги; null, пока диалог не подтвержден.
        /// </summary>
        public RttLimits Result { get; private set; }

        public void Save()
        {
            Result = new RttLimits(Min, Avg, Max);
            TryClose(true);
        }

        public void Cancel()
        {
            Result = null;
            TryClose(false);
        }
    }
}
