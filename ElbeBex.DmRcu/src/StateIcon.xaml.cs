/*
 * Holds the code-behind for the StateIcon control and a binding converter that compares a value
 * with the converter parameter as strings.
 */
using System.Windows.Controls;
using System.Windows.Data;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    /// <summary>
    /// Логика взаимодействия для StateIcon.xaml
    /// </summary>
    public partial class StateIcon : UserControl
    {
        #region Ctor

        /// <inheritdoc />
        public StateIcon()
        {
            InitializeComponent();
        }

        #endregion
    }

    public class StateToBooleanConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        /// <inheritdoc />
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns a nullable bool boxed as an object. For example, StateEnum.Error compared
            // with the parameter "Error" gives true, and a null value gives null rather than
            // false.
            return value?.ToString().Equals(parameter?.ToString());
        }

        /// <inheritdoc />
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter; writing back throws.
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
