/*
 * A named collection of output messages that renders itself as a receiver command. BuildEm wraps
 * the BuildRequest string in a single "set_em" command. Subclasses override either method to
 * change the request text or to split it across several commands.
 */
using System.Linq;
using Gnss.Greis;
using Utilities;


namespace Gnss.Messages
{
    public class MsgSet
    {
        public string Name { get; set; }
        public SmartCollection<OutMsg> Messages { get; set; } = new SmartCollection<OutMsg>();

        /// <summary>
        /// Lists type/id pairs, for example "rtcm3/1004,rtcm3/1005"; it is empty when there are no
        /// messages.
        /// </summary>
        public virtual string Description => string.Join(",", Messages.Select(m => m.Type + "/" + m.MsgID));
        public virtual bool Editing { get; set; }

        /// <summary>
        /// Getter-only with no initializer, so it reads 0 unless a subclass overrides it.
        /// </summary>
        public virtual int SetMaxLength { get; }

        public virtual IGreisCommand[] BuildEm(string port = "", string rate = "1")
        {
            return new IGreisCommand[] {new GreisCommand(GreisCommandType.em, "set_em", port, BuildRequest(rate), "") };
        }

        public virtual string BuildRequest(string rate = "1")
        {
            // The default rate leaves the name bare; Name "std" with rate "5" gives "std:5".
            return rate == "1" ? Name : Name + ":" + rate;
        }
    }

}
