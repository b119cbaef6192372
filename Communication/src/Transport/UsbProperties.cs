/*
 * Reads the receiver id from a settings dictionary and formats it for display and as an address
 * string.
 */
namespace Communication.Transport
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using LocalResources.Properties;

    /// <summary>
    /// Настройки USB
    /// </summary>
    public class UsbProperties : IChannelInfo
    {
        public string Id { get; set; }

        /// <summary>
        /// Парсинг данных
        /// </summary>
        /// <param name="properties"> The properties. </param>
        public static UsbProperties ParseProperty(Dictionary<string, string> properties)
        {
            string id;
            try
            {
                // The "UsbReceiverId" key must be present, but an empty value is accepted. A
                // missing key is rethrown wrapped with the "Usb" connection name.
                if (!properties.TryGetValue("UsbReceiverId", out id))
                {
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.NotValidProperty, "UsbReceiverId"));
                }

            }
            catch (Exception exception)
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.ConnectionSettingsParseError, "Usb", exception.Message));
            }
            return new UsbProperties {Id = id};
        }

        public string ChannelInfo
        {
            get { return "USB"; }
        }

        public string GetAddressString()
        {
            string result = Id;
            // An id of "A\B\C" splits into three parts and gives "USB:C". With fewer than three
            // parts, the whole id is used. A null Id throws here.
            string[] parts = Id.Split('\\');
            if (parts.Length > 2)
            {
                result = parts[2];
            }
            return string.Format(CultureInfo.InstalledUICulture, "USB:{0}", result);
        }
    }
}
