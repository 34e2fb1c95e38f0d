/*
 * Converts a StateEnum to its localized display name for bindings and gives null for any other
 * value. ConvertBack maps four fixed display strings to Unknown, Normal, Warning and Error, any
 * other string to None, and null to null.
 */
namespace ElbeBex.DmRcu
{
    using System.Windows.Data;
    using System;
    using Caliburn.Micro;
    using ElbeBex.View;

    public class StateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and boxed values of other types both fail this pattern and give null.
            if (!(value is StateEnum a))
            {
                return null;
            }

            return StateEnumLocalize.GetDisplayName(a);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            switch ((string)value)
            {
                case "Неизвестно":
                    return StateEnum.Unknown;
                case "Норма":
                    return StateEnum.Normal;
                case "Ухудшение":
                    return StateEnum.Warning;
                case "Авария":
                    return StateEnum.Error;
                default:
                    return StateEnum.None;
            }
        }
    }
}
