/*
 * Groups the message payloads received at one time stamp for one subscriber identifier.
 */
using Utilities;


namespace Gnss.Messages
{
    public class EpochData
    {
        public UUID Subscriber;

        public int TimeStamp;

        public MessageData[] Messages;
    }
}
