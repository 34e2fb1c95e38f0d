namespace ElbeBex.View
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Инвертирующий converter из Boolean в Visibility
    /// </summary>
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// The convert.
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
            // Only the exact string "hidden" keeps layout space for a true value; any other
            // parameter collapses it.
            if (parameter != null && parameter.Equals("hidden"))
            {
                return (bool)value ? Visibility.Hidden : Visibility.Visible;
            }

            // True hides the element, false shows it; a non-bool value throws.
            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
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
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both Hidden and Collapsed map back to false here, so the round trip gives the
            // inverse of the original flag only for Visible.
            return (Visibility)value == Visibility.Visible;
        }

        #endregion
    }
}
