/*
 * Projects a list of YNSatArrayControl into a lazy sequence of booleans, one per control, that is
 * true where the control has a non-empty Label. Used as a MultiBinding source for row labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace ParametersBuilder
{
    /// <summary>
    /// Конвертер для MultiBinding - получает массив меток строк массива YNValueControl из контейнера строк.
    /// </summary>
    public class LabelsArrayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnumerable<YNSatArrayControl> lstSigComb = null;
            // ItemCollection implements only the non-generic IEnumerable, so it needs its own
            // branch; the IEnumerable<object> fallback covers plain item lists.
            var collection = value as System.Windows.Controls.ItemCollection;
            if(collection == null)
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
                // Cast and Select are lazy, so a non-YNSatArrayControl element throws
                // InvalidCastException only when the result is enumerated.
                return lstSigComb.Select(b => !string.IsNullOrEmpty(b.Label));
            }
            // Null or an unsupported value yields an empty array, so the binding target always
            // gets a sequence.
            return new object[0];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

    }
}
