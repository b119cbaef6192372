/*
 * Holds a user-built list of output messages, each with its own rate, phase, count and optional
 * flag, and turns it into receiver commands. BuildRequest renders one brace-wrapped window of at
 * most five messages, starting at _buildCount. BuildEm moves that window forward in steps of five
 * and emits one command per batch, then resets the window to zero. Because the window lives in a
 * field, a BuildRequest call made after BuildEm has returned starts from the first message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using Gnss.Greis;
using Gnss.Utils;
using Utilities;


namespace Gnss.Messages
{
    [XmlInclude(typeof(EditableOutMsg))]
    public class CustomMessageSet : EditableMsgSet
    {
        /// <summary>
        /// A random identity is assigned at construction; the setter lets a stored value replace
        /// it.
        /// </summary>
        public UUID Uid { get; set; }
        private int _buildCount;
        /// <summary>
        /// Batch size: both the window width in BuildRequest and the stride in BuildEm.
        /// </summary>
        private readonly int _maxCount = 5;

        public CustomMessageSet()
        {
            Uid = UUID.Random();
        }

        public override bool CanRestore
        {
            get { return false; }
        }

        public override string BuildRequest(string rate = "1")
        {
            string req = "";
            req += "{";
            bool first = true;
            // With 12 messages and _buildCount 5 this takes messages 5 to 9; an empty list yields
            // "{}".
            foreach (var msg in Messages.Skip(_buildCount).Take(_maxCount))
            {
                if (!first)
                {
                    req += ",";
                }

                first = false;

                // A null or empty flag leaves the last slot blank, so rtcm3/1004 with Rate "1",
                // Phase 0 and Count 0 gives "rtcm3/1004:{1,0,0,}"; a set flag is written after
                // "0x".
                if (string.IsNullOrEmpty(msg.Flag))
                {
                    req += string.Format(CultureInfo.InvariantCulture, "{0}/{1}:{{{2},{3},{4},}}", msg.Type, msg.MsgID, msg.Rate, msg.Phase, msg.Count);
                }
                else
                {
                    req += string.Format(CultureInfo.InvariantCulture, "{0}/{1}:{{{2},{3},{4},0x{5}}}", msg.Type, msg.MsgID, msg.Rate, msg.Phase, msg.Count, msg.Flag);
                }
            }

            req += "}";
            return req;
        }

        public override IGreisCommand[] BuildEm(string port = "", string rate = "1")
        {
            // Fewer than five messages fit in one command named "set_em"; exactly five already
            // takes the loop and yields a single "set_em_0".
            if (Messages.Count < _maxCount)
            {
                return new IGreisCommand[] { new GreisCommand(GreisCommandType.em, "set_em", port, BuildRequest("1"), "") };
            }

            var commands = new List<IGreisCommand>();
            _buildCount = 0;
            while (_buildCount < Messages.Count)
            {
                // Each command name carries its start index, so 12 messages give set_em_0,
                // set_em_5 and set_em_10, holding 5, 5 and 2 messages.
                commands.Add(new GreisCommand(GreisCommandType.em, "set_em_" + _buildCount, port, BuildRequest("1"), ""));
                _buildCount += _maxCount;
            }
            // The reset makes later BuildRequest calls begin at the first message again.
            _buildCount = 0;

            return commands.ToArray();
        }


    }
}
