/*
 * Places a BooleanHelper in a grid cell by finding it inside a CompositeCollection of groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ParametersBuilder
{
    public class GridColumnRowConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects values[0] to be a CompositeCollection of CollectionContainers of
        /// Collection&lt;BooleanHelper&gt; and values[1] to be the item to place. With parameter
        /// "row" it returns the row, otherwise the column. Each group's items wrap every `count`
        /// rows into extra column bands, so column = band * groupCount + groupIndex.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2)
                return 0;

            var index = 0;
            // 15 rows per band, or 21 when there are more than 10 groups. Example: 3 groups, with
            // the item at position 17 of group 1, gives row 17 % 15 = 2 and column (17 / 15) * 3 +
            // 1 = 4.
            var count = 15;
            if (values[0] == null || values[0] == DependencyProperty.UnsetValue || !(values[0] is CompositeCollection))
                return index;
            var lstValues = (CompositeCollection)values[0];
            if (lstValues.Count > 10)
                count = 21;
            if (values[1] == null || values[1] == DependencyProperty.UnsetValue)
                return index;
            var counter = 0;
            var groupCounter = 0;
            var bSat = false;
            foreach (var value in ((IEnumerable)lstValues))
            {
                bSat = false;
                if (value is CollectionContainer)
                {
                    // When there are more than 7 groups, empty groups are skipped and do not
                    // advance groupCounter. The multiplier below still counts them. The cast
                    // throws if a container holds another collection type.
                    if (((Collection<BooleanHelper>)(((CollectionContainer)value).Collection)).Count == 0
                        && lstValues.Count > 7)
                        continue;
                    counter = 0;
                    foreach (var item in ((CollectionContainer)value).Collection)
                    {
                        // Reference equality: the exact bound item must be found, not an equal
                        // one.
                        if (item == values[1])
                        {
                            bSat = true;
                            break;
                        }
                        counter++;
                    }
                }
                if (bSat)
                    break;
                groupCounter++;
            }
            if (parameter != null && parameter.ToString().ToLower() == "row")
            {
                // The case-insensitive "row" parameter selects the row index; any other parameter,
                // or none, gives the column.
                return counter % count;
            }

            index = (counter / count) * lstValues.Count + groupCounter;

            return index;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
