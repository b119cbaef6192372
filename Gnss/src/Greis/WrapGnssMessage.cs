/*
 * Unwraps a message carried inside another message's body: byte 0 is an id, bytes 1 to 5 are the
 * inner header as UTF-8 and the rest is the inner body. A body under six bytes gives no inner
 * message; exactly six bytes give an empty inner body.
 */
using System.Linq;
using System.Text;
using DorvoTor;

namespace Gnss.Greis
{
    public class WrapGnssMessage : GnssMessage
    {
        public byte Id
        {
            get { return Body != null && Body.Length != 0 ? Body[0] : (byte) 0; }
        }

        public WrapGnssMessage(string header, byte[] body) : base(header, body)
        {

        }

        public override GnssMessage GetWrappedMessage()
        {
            if (Body == null || Body.Length < 6)
                return  null;
            return new GnssMessage(Encoding.UTF8.GetString(Body.Skip(1).Take(5).ToArray()),
                                    Body.Skip(6).ToArray());
        }
    }       
}
