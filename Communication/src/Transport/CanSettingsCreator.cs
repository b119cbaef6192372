/*
 * Builds CAN channel settings from a property dictionary. Any exception from parsing is logged and
 * turned into a null result, so callers check for null rather than catch.
 */
namespace Communication.Transport
{
    using System;
    using System.Collections.Generic;
    using Utilities;

    public class CanSettingsCreator : ChannelSettingsFactory
    {
        public override IChannelInfo FactoryMethod(Dictionary<string, string> properties)
        {
            try
            {
                return CanProperties.ParseProperty(properties);
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                return null;
            }
        }
    }
}
