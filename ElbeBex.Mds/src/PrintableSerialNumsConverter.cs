using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ElbeBex.Mds
{
    /// <summary>
    /// The serial-number line of SNConfigView: the equipment numbers (SNConfigViewModel.SerialNumbers)
    /// in one line, the ones not known left out. The second value (the dialog's DataContext) only makes
    /// the line refresh.
    /// </summary>
    public class PrintableSerialNumsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var numbers = values.FirstOrDefault() as IEnumerable<string> ?? Enumerable.Empty<string>();
            return string.Join(", ", numbers.Where(a => !string.IsNullOrWhiteSpace(a)));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
