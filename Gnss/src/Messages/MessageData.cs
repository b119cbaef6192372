/*
 * One received message payload with its type, identifier and rate; UIdString joins type and
 * identifier, for example "rtcm3/1004".
 */
using System;



namespace Gnss.Messages
{
    public class MessageData
    {
        public MessageType Type;
        public string MessageId;
        public double Rate;
        public byte[] RawData;

        public string UIdString
        {
            get { return Type + "/" + MessageId; }
        }
    }
}
