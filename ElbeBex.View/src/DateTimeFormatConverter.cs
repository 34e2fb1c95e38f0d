namespace ElbeBex.View
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Преобразователь формата даты
    /// </summary>
    public class DateTimeFormatConverter : IValueConverter
    {
        /// <summary>
        /// Преобразование значения
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A parameter is taken as a DateTime format string, for example "dd.MM.yyyy" gives
            // 05.03.2024; a non-DateTime value then throws on the cast.
            if (parameter != null)
            {
                return ((DateTime)value).ToString((string)parameter);
            }

            // Without a parameter any value is shown through ToString, and a null value throws
            // here.
            return value.ToString();
        }

        /// <summary>
        /// The convert back.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// Always; the conversion is one-way.
        /// </exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; binding this converter two-way fails on write back.
            throw new NotSupportedException();
        }
    }
}
