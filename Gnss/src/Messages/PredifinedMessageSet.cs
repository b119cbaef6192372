/*
 * Edits a named message set on the receiver, using the name as the command path. Messages carry
 * Added, Edited and Removed flags: GetApplyPacket turns them into create, set and remove commands,
 * and MessForEditing counts the flagged messages. Every element is cast to EditableOutMsg, so any
 * other item type throws InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gnss.Greis;
using Utilities;

namespace Gnss.Messages
{
    public class PredifinedMessageSet : EditableMsgSet
    {
        public PredifinedMessageSet(string greisCommand)
        {
            Name = greisCommand;
        }

        public void ReplaceMessages(SmartCollection<OutMsg> messages)
        {
            // Old messages are only flagged Removed and stay in the collection beside the new ones
            // flagged Added, so the next apply packet removes the former and creates the latter.
            Messages.Cast<EditableOutMsg>().ToList().ForEach(m => m.Removed = true);
            messages.Cast<EditableOutMsg>().ToList().ForEach(m => m.Added = true);
            Messages.AddRange(messages);
        }

        public IGreisCommand GetCommand
        {
            get { return new GreisCommand(GreisCommandType.on, "msg on_" + Name, Name); }
        }

        public IGreisCommand InitCommand
        {
            get { return new GreisCommand(GreisCommandType.init, "msg init_" + Name, Name + "/"); }
        }

        public int MessForEditing
        {
            get { return Messages.Cast<EditableOutMsg>().Count(m => m.Added || m.Edited || m.Removed); }
        }

        /// <summary>
        /// For each message the order is create, set, remove, and a message with several flags
        /// yields several commands. Example: Rate 1, Phase 0, Count 5 and Flag 3 give the set
        /// argument {1,0,5,0x3} for the path Name/Type/MsgID.
        /// </summary>
        public IGreisCommand[] GetApplyPacket()
        {
            var pack = new List<IGreisCommand>();
            foreach (var m in Messages.Cast<EditableOutMsg>())
            {
                if (m.Added)
                {
                    pack.Add(new GreisCommand(GreisCommandType.create_msg, "create_" + Name + "_" + m.MsgID, Name +
                                                                                              "/" + m.Type + "/" +
                                                                                              m.MsgID));
                }
                if (m.Edited)
                {
                    pack.Add(new GreisCommand(GreisCommandType.set, "edit_" + Name + "_" + m.MsgID, Name + "/" + m.Type + "/" + m.MsgID,
                                                string.Format(CultureInfo.InvariantCulture, "{{{0},{1},{2},0x{3}}}", m.Rate, m.Phase, m.Count, m.Flag)));
                }
                if(m.Removed)
                {
                    pack.Add(new GreisCommand(GreisCommandType.remove_msg, "remove_" + Name + "_" + m.MsgID, Name + "/" + m.Type + "/" + m.MsgID));
                }
            }
            return pack.ToArray();
        }
    }
}
