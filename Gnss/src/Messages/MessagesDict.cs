/*
 * Loads the message catalogue from a JSON resource once and flattens it into a list. The Lazy
 * builder reads and deserializes Resources/msg_greis.json on first use. GetMessages stores that
 * result in AllMessages, then walks type, group and message name in turn to create one
 * GreisMessage per entry.
 */
using System;
using System.Collections.Generic;
using Utilities;

namespace Gnss.Messages
{
    public static class MessagesDict
    {
        /// <summary>
        /// Stays null until GetMessages first runs; each later call assigns the same cached
        /// dictionary again.
        /// </summary>
        public static Dictionary<MessageType, Dictionary<MessageGroup, Dictionary<string, string>>> AllMessages;

        public static List<GreisMessage> GetMessages()
        {
            AllMessages = AllMessagesBuilder.Value;
            List<GreisMessage> messages = new List<GreisMessage>();
            foreach (var allMessage in AllMessages)
            {
                foreach (var messageGroup in allMessage.Value)
                {
                    foreach (var greisMessage in messageGroup.Value)
                    {
                        messages.Add(new GreisMessage{Type = allMessage.Key, Group = messageGroup.Key, Message = greisMessage.Key, Description = greisMessage.Value});
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// Lazy's default mode runs the loader only once, even when threads race; an exception
        /// thrown by the loader is cached and rethrown on every later access.
        /// </summary>
        public static Lazy<Dictionary<MessageType, Dictionary<MessageGroup, Dictionary<string, string>>>> AllMessagesBuilder =
            new Lazy<Dictionary<MessageType, Dictionary<MessageGroup, Dictionary<string, string>>>>(() =>
            {
                var messagesDictionary = ConvertUtils.JsonDeserializeFromFile(typeof(Dictionary<MessageType, Dictionary<MessageGroup, Dictionary<string, string>>>), System.IO.Path.Combine("Resources", "msg_greis.json"));
                // A result of any other type becomes null through as, and GetMessages then fails
                // when it enumerates it.
                return messagesDictionary as Dictionary<MessageType, Dictionary<MessageGroup, Dictionary<string, string>>>;
            });
    }
}
