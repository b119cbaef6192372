/*
 * Converter that shows "+" only when the value's ToString equals that of ComInterfaceState.on, and
 * "-" for null or any other state. ConvertBack throws, so bindings must be one way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace NetInterfaces
{
    public class DeviceStateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null) return "-";
            if(value.ToString() != ComInterfaceState.on.ToString()) return "-";
            return "+";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
