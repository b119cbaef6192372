/*
 * Builds USB settings from a dictionary. A parse failure is logged and yields null instead of an
 * exception, so callers must check for null.
 */
namespace Communication.Transport
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Создает настройки USB
    /// </summary>
    public class UsbSettingsCreator : ChannelSettingsFactory
    {
        public override IChannelInfo FactoryMethod(Dictionary<string, string> properties)
        {
            try
            {
                return UsbProperties.ParseProperty(properties);
            }
            catch (Exception exception)
            {
                Utilities.Logger.TraceError(exception);
                return null;
            }
        }
    }
}
