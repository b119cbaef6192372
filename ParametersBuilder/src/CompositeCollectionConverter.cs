/*
 * Turns a sequence of objects that implement IBoolHelperHolder into one CompositeCollection, so a
 * single binding can enumerate the BoolValues of every holder as one flat list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ParametersBuilder
{
    /// <summary>
    /// Конвертер для получения массива свойств всех элементов колекций объектов реализующих IBoolHelperHolder
    /// </summary>
    public class CompositeCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var collections = value as IEnumerable<object>;
            var compCollection = new CompositeCollection();
            if (collections != null)
            {
                // Cast is lazy, so an element that does not implement IBoolHelperHolder throws
                // InvalidCastException inside the loop below, not here.
                var boolHandlerColl = collections.Cast<IBoolHelperHolder>();
                if (boolHandlerColl != null)
                    foreach (var boolHolder in boolHandlerColl)
                        compCollection.Add(new CollectionContainer { Collection = boolHolder.BoolValues });
            }
            return compCollection;
        }

        /// <summary>
        /// Returns the value unchanged; no conversion back is done.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
