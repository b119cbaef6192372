/*
 * CAN channel settings that hold no values: parsing ignores the dictionary and returns a new empty
 * instance, while both the channel text and the address text throw NotSupportedException.
 */
namespace Communication.Transport
{
    using System;
    using System.Collections.Generic;

    public class CanProperties : IChannelInfo
    {
        public string ChannelInfo
        {
            get { throw new NotSupportedException(); }
        }

        public string GetAddressString()
        {
            throw new NotSupportedException();
        }

        public static CanProperties ParseProperty(Dictionary<string, string> properties)
        {
            return new CanProperties();
        }
    }
}
