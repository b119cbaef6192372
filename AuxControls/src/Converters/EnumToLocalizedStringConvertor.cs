using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Utilities;

namespace AuxControls.Converters
{
    /// <summary>
    /// Convert value to text. Needs value type to be attribute
    /// decorated and the attribute should implement the 
    /// IEnumValueAttribute interface.
    /// </summary>
    public class EnumToLocalizedStringConvertor : IValueConverter
    {
        /// <summary>
        /// Convert from the enum value to a localizable string representation.
        /// </summary>
        /// <param name="value">enum value</param>
        /// <param name="targetType">type to convert to</param>
        /// <param name="parameter">conversion parameter (not used)</param>
        /// <param name="culture">culture info to use</param>
        /// <returns>string representation</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value is returned unchanged. A value that is not an Enum is passed on as null
            // by the "as" cast.
            return value == null ? value : EnumExtender.GetLocalizedDescription(value as Enum);
        }

        /// <summary>
        /// Convert from localized string to enum value.
        /// </summary>
        /// <param name="value">localized string</param>
        /// <param name="targetType">type to convert to</param>
        /// <param name="parameter">conversion parameter (not used)</param>
        /// <param name="culture">culture info to use</param>
        /// <returns>enum value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // With no target type, the incoming value is returned unconverted.
            return targetType == null ? value : GetEnum(value.ToString(), targetType);
        }

        /// <summary>
        /// Helper function converts localized string to a given enum type.
        /// </summary>
        /// <param name="localString">localized string representation</param>
        /// <param name="enum">enum type</param>
        /// <returns>enum value</returns>
        public static object GetEnum(string localString, Type @enum)
        {
            if (localString == null)
            {
                throw new ArgumentNullException("localString");
            }

            if (string.IsNullOrEmpty(localString))
            {
                // An empty string gives string.Empty, not an enum value, so callers must not
                // assume the result is of type @enum.
                return string.Empty;
            }

            // Enum.GetValues throws ArgumentException when @enum is not an enum type.
            IEnumerable<Enum> allEnumValue = Enum.GetValues(@enum).Cast<Enum>();
            // The first value whose localized description matches wins. If no value matches, the
            // result is null.
            return allEnumValue.FirstOrDefault(p => EnumExtender.GetValueByLocalizedDescription(p, localString));
        }
    }
}
