/*
 * Splits one receiver line into header, comment and value. The body, decoded as UTF-8, is matched
 * against %comment%value: Comment is the text between the first and last percent signs and Value
 * is what follows. For example, the body %abc%xyz gives abc and xyz.
 */
using System.Text;
using DorvoTor;
using System.Text.RegularExpressions;

namespace Gnss.Greis
{
    public class GnssLineReply : IGreisLineReply
    {
        private static Regex _valuetMask = new Regex("%(.*)%(.+)*");
        private RawGnss _raw;

        public string RawLine
        {
            get { return Encoding.UTF8.GetString(_raw.Raw); }
        }

        /// <summary>
        /// Runs again on every access. This pattern always reports three groups, so only Success
        /// decides, and without a match Value falls back to the whole raw line, header included.
        /// </summary>
        private Match _valMatch
        {
            get { return _valuetMask.Match(Encoding.UTF8.GetString(_raw.Body)); }
        }
        public string Comment
        {
            get
            {
                if (_valMatch.Success && _valMatch.Groups.Count == 3)
                {
                    return _valMatch.Groups[1].Value;
                }
                return string.Empty;
            }
        }

        public string Header
        {
            get { return _raw.Header; }
        }

        public string Value
        {
            get
            {
                if (_valMatch.Success && _valMatch.Groups.Count == 3)
                {
                    return _valMatch.Groups[2].Value;
                }
                return RawLine;
            }
        }

        public GnssLineReply(RawGnss raw)
        {
            _raw = raw;
        }

    }
}
