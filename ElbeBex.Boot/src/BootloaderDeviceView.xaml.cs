using System;
using System.Globalization;
using System.Windows.Data;

namespace ElbeBex.Boot
{
    /// <summary>
    /// The view of <see cref="BootloaderDeviceViewModel"/> (an item of the loader's device list).
    /// </summary>
    public partial class BootloaderDeviceView
    {
        /// <summary>
        /// Negates a bool: a device is removed only while no step runs.
        /// </summary>
        public static readonly IValueConverter Not = new NotConverter();

        public BootloaderDeviceView()
        {
            InitializeComponent();
        }

        private class NotConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
        }
    }
}
