namespace ElbeBex.View
{
    using System;
    using System.Globalization;
    using System.Linq;

    using ElbeBex.Core.Extentions;

    /// <summary>
    /// ViewModel сообщения о событии.
    /// </summary>
    public class LogMessageViewModel
    {
        /// <summary>
        /// Тип события.
        /// </summary>
        private LogMessageType _type;

        /// <summary>
        /// Тип события.
        /// </summary>
        public LogMessageType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                // Setting Type also refreshes TypeDisplayName. A value other than Info, Warning or
                // Error makes this setter throw.
                TypeDisplayName = LogMessageTypeHelper.GetDisplayName(_type);
            }
        }

        /// <summary>
        /// Отображаемое имя типа события.
        /// </summary>
        public string TypeDisplayName { get; private set; }

        /// <summary>
        /// Дата и время события.
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Источник события.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Сообщение события.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Проверяет, отобразится сообщение в списке.
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <returns>Статус.</returns>
        public virtual bool Filter(string value)
        {
            if (value.IsNullOrWhiteSpace())
            {
                return true;
            }

            // The filter splits on single spaces and skips empty pieces. Every word must match at
            // least one field, e.g. "pump error" needs both words.
            foreach (var item in value.Split(' ').Where(a => !a.IsNullOrWhiteSpace()))
            {
                // Matching is a case-insensitive substring search, and a null field counts as no
                // match.
                if ((TypeDisplayName?.IndexOf(item, 0, StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0 &&
                    (Source?.IndexOf(item, 0, StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0 &&
                    (Message?.IndexOf(item, 0, StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0 &&
                    (DateTime.ToString(CultureInfo.InvariantCulture)?.IndexOf(item, 0, StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0)
                {
                    return false;
                }
            }

            return true;   
        }
    }

    /// <summary>
    /// Helper класс, предоставляющий методы для работы с типом <see cref="LogMessageType"/>.
    /// </summary>
    public static class LogMessageTypeHelper
    {
        /// <summary>
        /// Возвращает отображаемое имя для <see cref="LogMessageType"/>.
        /// </summary>
        /// <param name="type">Тип.</param>
        /// <returns>Отображаемое имя.</returns>
        public static string GetDisplayName(this LogMessageType type)
        {
            switch (type)
            {
                case LogMessageType.Info:
                    return RS.LogMessageTypeHelper_GetDisplayName_Info;
                case LogMessageType.Warning:
                    return RS.LogMessageTypeHelper_GetDisplayName_Warning;
                case LogMessageType.Error:
                    return RS.LogMessageTypeHelper_GetDisplayName_Error;
                default:
                    // Only the three known types have a display name.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
