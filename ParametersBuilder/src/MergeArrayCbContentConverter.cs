/*
 * Decides whether a content presenter in a grid shows its content.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ParametersBuilder
{
    public class MergeArrayCbContentConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects values[0] to be a ContentPresenter, values[1] a column step parsable as int, and
        /// values[2] the content. Content is returned only when the presenter's Grid column is a
        /// multiple of the step. With step 3, columns 0, 3 and 6 show content and the others get an
        /// empty string.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 3)
                return string.Empty;
            if (values[0] == null || values[0] == DependencyProperty.UnsetValue || !(values[0] is UIElement))
                return string.Empty;
            // Only UIElement is tested above; anything that is not a ContentPresenter makes this
            // cast throw.
            var cp = (ContentPresenter)values[0];
            if (values[1] != null && values[1] != DependencyProperty.UnsetValue)
            {
                int index;
                if (int.TryParse(values[1].ToString(), out index))
                {
                    var col = Grid.GetColumn(cp);
                    // A step of 0 makes the integer modulo throw DivideByZeroException.
                    if (col % index == 0)
                    {
                        // Shown cells after the first column get a wider left margin, set directly
                        // on the presenter as a side effect of conversion.
                        if (col > 0)
                        {
                            cp.Margin = new Thickness(5, 2, 2, 2);
                        }
                        return values[2];
                    }
                }
            }
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
