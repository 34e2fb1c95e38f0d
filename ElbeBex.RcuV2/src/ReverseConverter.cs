/*
 * One-way converter that presents a series collection in reverse order. The result is a LINQ
 * sequence, not the observable collection itself; converting back throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Caliburn.Micro;
using LiveCharts.Wpf;

namespace ElbeBex.RcuV2
{
  public class ReverseConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return ((IObservableCollection<StackedAreaSeries>)value).Reverse();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
