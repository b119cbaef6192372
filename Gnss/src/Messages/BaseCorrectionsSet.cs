/*
 * Wraps a set type for the base class and exposes the inherited BuildRequest result at rate "1" as
 * MessagesStr.
 */
using NetInterfaces;


namespace Gnss.Messages
{
    public class BaseCorrectionsSet : OutMsgSet
    {

        public BaseCorrectionsSet(SetType type)
            : base(type)
        {

        }

        public string MessagesStr
        {
            get { return BuildRequest("1"); }
        }
    }
}
