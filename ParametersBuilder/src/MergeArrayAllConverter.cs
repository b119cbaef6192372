/*
 * Collects each YNSatArrayControl's AggregateValue from the bound item list, giving the state of
 * each master checkbox in item order. Items can come from an ItemsControl's ItemCollection or from
 * any IEnumerable<object>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ParametersBuilder
{
    /// <summary>
    /// Класс конвертера для получения итогового состояния мастер-чекбоксов из массива обычных чекбоксов.
    /// </summary>
    public class MergeArrayAllConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnumerable<YNSatArrayControl> lstSigComb = null;
            // ItemCollection is not IEnumerable<object>, which is why it is tried first with its
            // own cast.
            var collection = value as System.Windows.Controls.ItemCollection;
            if (collection == null)
            {
                var combinations = value as IEnumerable<object>;
                if (combinations != null)
                    lstSigComb = combinations.Cast<YNSatArrayControl>();
            }
            else
            {
                lstSigComb = collection.Cast<YNSatArrayControl>();
            }
            if (lstSigComb != null)
            {
                // The result is lazy, so each AggregateValue is read when the target enumerates
                // the sequence, not when Convert returns.
                return lstSigComb.Select(b => b.AggregateValue);
            }
            return new object[0];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

    }
}
