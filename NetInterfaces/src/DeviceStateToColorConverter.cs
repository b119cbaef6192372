/*
 * WPF value converter that turns a device state into a color string. Null, or any value whose
 * ToString equals that of ComInterfaceState.unavailable, gives "LightGray", and everything else
 * gives "#FF1E93D5". ConvertBack throws, so bindings must be one way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

// ReSharper disable once CheckNamespace
namespace NetInterfaces
{
    public class DeviceStateToColorConverter : IValueConverter
    {
        #region IValueConverter impl

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null) return "LightGray";
            if(value.ToString() != ComInterfaceState.unavailable.ToString()) return "#FF1E93D5";
            return "LightGray";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
