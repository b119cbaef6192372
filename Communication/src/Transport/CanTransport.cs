/*
 * CAN transport whose two constructors succeed, but whose opening, reading, sending, closing and
 * channel text all throw NotSupportedException. The settings given to the constructor are not
 * stored, and that constructor only chains to the parameterless one.
 */
namespace Communication.Transport
{
    using System;
    using System.Threading.Tasks;

    public class CanTransport : TransportBase
    {
        public override string ChannelInfo
        {
            get { throw new NotSupportedException(); }
        }

        public CanTransport(CanProperties properties) : this()
        {

        }

        public CanTransport()
        {
            
        }
        /// <summary>
        /// The base Dispose(true) calls Close, so disposing a CAN transport raises this exception
        /// as well.
        /// </summary>
        public override void Close()
        {
            throw new NotSupportedException();
        }
        public override Task<bool> OpenAsync()
        {
            throw new NotSupportedException();
        }

        public override void SendBytes(byte[] bytes)
        {
            throw new NotSupportedException();
        }

        public override bool Open()
        {
            throw new NotSupportedException();
        }

        public override Task AsyncRead()
        {
            throw new NotSupportedException();
        }
    }
}
