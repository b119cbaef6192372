/*
 * Collects the lines answering one command, matched by comment, and tracks whether the reply is
 * complete and whether its header signals success or error.
 */
using System;
using System.Text.RegularExpressions;
using DorvoTor;

namespace Gnss.Greis
{
    /// <summary>
    /// Ответ приемника на команду
    /// </summary>
    public class GreisReply : IGreisReply
    {
        private static readonly Regex _reMask = new Regex("(RE)[0-9a-fA-F]{3}");
        private static readonly Regex _erMask = new Regex("(ER)[0-9a-fA-F]{3}");

        public string Comment { get; private set; }
        public string Raw { get; private set; }
        
        public GreisReply(string comment, bool isList = false)
        {
            Comment = comment;
            IsList = isList;
        }
        
        public virtual bool IsList { get; private set; }

        /// <summary>
        /// Lines with no comment are accepted as continuation lines. A list reply becomes ready
        /// only on its _end marker; any other reply becomes ready after its first accepted line. Ok
        /// and IsError are taken from the latest line's header, which must contain RE or ER
        /// followed by three hex digits.
        /// </summary>
        public bool TryAddValue(IGreisLineReply reply)
        {
            if (IsList && reply.Comment == Comment + "_end")
            {
                IsReady = true;
                return true;
            }

            if (!String.IsNullOrEmpty(reply.Comment) && reply.Comment != Comment)
                return false;

            Raw += reply.RawLine;
            Raw += Environment.NewLine;
            Reply += reply.Value.Trim();
            Reply += Environment.NewLine;
            IsError = _erMask.IsMatch(reply.Header);
            Ok = _reMask.IsMatch(reply.Header);
            IsReady = !IsList;
            return true;
        }

        public string Reply { get; private set; }

        public bool IsError { get; private set; }

        public bool Ok { get; private set; }

        public bool IsReady { get; private set; }

        public bool Timeout { get; set; }

        public void SetContent(string content)
        {
            Reply = content;
        }
    }
}
