/*
 * Binding converter that turns a modem id into a relative image path. It looks the id up in a list
 * of id, image and name entries read once from Resources\modemPng.json beside the executing
 * assembly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using Utilities;

namespace ModemControls
{
    public class ModemId
    {
        public string Image { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class ModemToImageConverter : IValueConverter
    {
        public static List<ModemId> _modems;

        public static List<ModemId> Modems
        {
            get
            {
                // The list is loaded lazily. If deserialization yields null or the assembly
                // directory is unknown, _modems stays null and the load is tried again on the next
                // access.
                if (_modems != null) return _modems;

                var basePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (basePath != null)
                    _modems =
                        ConvertUtils.JsonDeserializeFromFile(typeof (List<ModemId>),
                            Path.Combine(basePath, @"Resources\modemPng.json")) as List<ModemId>;

                return _modems;
            }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null || string.IsNullOrEmpty(value.ToString()))
                    return null;

                // The match is by exact string Id, so an entry with Image "x.png" gives
                // "Images/Modems/x.png". If the list failed to load, this lookup throws, and the
                // catch turns that into null.
                var me = Modems.FirstOrDefault(m => m.Id == value.ToString());
                if (me == null)
                    return null;

                return "Images/Modems/" + me.Image;
            }
            catch (Exception exc)
            {
                Logger.TraceError(exc);
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: converting a path back to an id always throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}
