/*
 * Builds TCP channel settings from a property dictionary. Any parse exception is logged and turned
 * into a null result, so callers check for null instead of catching.
 */
namespace Communication.Transport
{
    using System;
    using System.Collections.Generic;
    using Utilities;

    public class TcpSettingsCreator : ChannelSettingsFactory
    {
        public override IChannelInfo FactoryMethod(Dictionary<string, string> properties)
        {
            try
            {
                return TcpProperties.ParseProperty(properties);
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                return null;
            }
        }
    }
}
