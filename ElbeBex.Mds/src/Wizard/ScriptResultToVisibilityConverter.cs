/*
 * One-way converter that shows an element only when the text of the bound value equals the text of
 * the parameter.
 */
namespace ElbeBex.Mds.Wizard
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class ScriptResultToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Two nulls compare equal, so a null value with no parameter gives Visible; Hidden
            // keeps the element's layout space.
            return value?.ToString() == parameter?.ToString() ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
