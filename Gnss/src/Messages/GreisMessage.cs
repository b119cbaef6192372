/*
 * Flat record of one catalogue entry, which MessagesDict.GetMessages builds from the nested type,
 * group and message map.
 */
namespace Gnss.Messages
{
    public class GreisMessage
    {
        public MessageType Type { get; set; }
        public MessageGroup Group { get; set; }
        public string Message { get; set; }
        public string Description { get; set; }
    }
}
