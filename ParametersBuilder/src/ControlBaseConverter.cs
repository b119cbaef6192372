/*
 * Exposes any object sequence as a sequence of ControlBase, and gives an empty array for null or
 * for values that are not IEnumerable<object>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ParametersBuilder
{
    public class ControlBaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var collection = value as IEnumerable<object>;
            // The Cast is lazy, so an element that is not a ControlBase throws only when the
            // binding target enumerates it.
            return collection != null ? collection.Cast<ControlBase>() : new ControlBase[0];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
