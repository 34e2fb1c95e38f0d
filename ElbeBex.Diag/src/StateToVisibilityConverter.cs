/*
 * Shows an element only when the bound value's text equals the converter parameter, so several
 * elements can each be keyed to one state.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElbeBex.Diag {
    public class StateToVisibilityConverter : IValueConverter {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Compares by ToString, so an enum value matches its name given as the parameter; when
            // both are null they match. Hidden keeps the element's layout space.
            return value?.ToString() == parameter?.ToString() ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();

        #endregion
    }
}
