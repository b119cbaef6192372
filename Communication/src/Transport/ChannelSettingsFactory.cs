/*
 * Base for creators that turn a string property dictionary into channel settings.
 */
namespace Communication.Transport
{
    using System.Collections.Generic;

    public abstract class ChannelSettingsFactory
    {
        public abstract IChannelInfo FactoryMethod(Dictionary<string, string> properties);
    }
}
