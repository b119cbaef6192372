using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel;


namespace Utilities
{
    /// <summary>
    /// Расширения
    /// </summary>
    public static class EnumExtender
    {
        /// <summary>
        /// Получение опписания из атрибута
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GetDescription(this Enum descrEnum)
        {
            // Values that are not a single named member, such as combined flags, have no member
            // and fall back to ToString.
            var mi = descrEnum.GetType().GetMember(descrEnum.ToString());
            if (mi != null && mi.Length > 0)
            {
                var attr = mi[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attr != null && attr.Count() > 0)
                    return ((DescriptionAttribute)attr.ElementAt(0)).Description;
            }

            return descrEnum.ToString();
        }

        /// <summary>
        /// Получение локализованной строки из члена перечисления. Описание члена должно быть получено из атрибута <see cref="LocalizedEnumAttribute"/> 
        /// </summary>
        /// <param name="enum">
        /// Член перечисления, для которого требуется получить описание
        /// </param>
        /// <returns>
        /// Локализованная строка <see cref="string"/>.
        /// </returns>
        public static string GetLocalizedDescription(this Enum @enum)
        {
            try
            {
                if (@enum == null) return null;
                string description = @enum.ToString();
                // Undefined values make GetField return null; the resulting exception is logged
                // and null is returned.
                var attributes = (DescriptionAttribute[])@enum.GetType().GetField(description).GetCustomAttributes(typeof(DescriptionAttribute), false);

                return attributes.Any() ? attributes[0].Description : description;

            }
            catch(Exception ex)
            {
                Logger.TraceError("GetLocalizedDescription " + @enum?.ToString());
                Logger.TraceError(ex);
            }

            return null;
        }

        public static bool GetValueByLocalizedDescription(this Enum @enum, string localString)
        {
            if (localString == null) return false;
            // A null enum throws here, since this method has no try block.
            string description = @enum.ToString();
            var attributes = (DescriptionAttribute[])@enum.GetType().GetField(description).GetCustomAttributes(typeof(DescriptionAttribute), false);

            return attributes.Any() && attributes[0].Description == localString;
        }
    }
}
