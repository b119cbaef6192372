/*
 * Describes a TCP endpoint as a serializable IPort. Its address, port, logical port, password, and
 * SSL and raw flags are plain settable properties. ConnectionSet copies them into a new
 * TcpConnectionSet on each read, turning the flags into "True" or "False". Ordering follows the
 * address string, and ValidatePort accepts either an IP literal or a host name that resolves.
 */
using System;
using System.Net;
using Communication;
using Utilities;

namespace Controllers.Connections
{
    [Serializable]
    public class TcpPort : IPort
    {
        public TcpPort()
        {

        }

        public string Address { get; set; }

        public string Port { get; set; }

        public string Password { get; set; }

        public string LogicalPort { get; set; }

        public bool Ssl { get; set; }

        public bool Raw { get; set; }

        public string BltAddress
        {
            get { return String.Empty; }
        }

        public string BltName
        {
            get { return string.Empty; }
        }

        public string Description
        {
            get { return "Tcp Port"; }
        }

        public string GnssId { get; set; }

        public string Manufacturer
        {
            get { return "Dravirix GNSS"; }
        }

        public string Name { get; set; }

        public ConnectionChannelType Type
        {
            get { return ConnectionChannelType.TcpClientStream; }
        }

        public ConnectionSet ConnectionSet
        {
            get
            {
                var set = new TcpConnectionSet();
                set.Properties[Communication.Constants.AddressProperty] = Address;
                set.Properties[Communication.Constants.PortProperty] = Port;
                set.Properties[Communication.Constants.LogicalPortProperty] = LogicalPort;
                set.Properties[Communication.Constants.PasswordProperty] = Password;
                set.Properties[Communication.Constants.SslProperty] = Ssl.ToString();
                set.Properties[Communication.Constants.RawProperty] = Raw.ToString();
                return set;
            }
        }

        /// <summary>
        /// Returns 0 for a non-TcpPort, an empty other address or an equal one. Otherwise the other
        /// address is compared with this one, so an ascending sort runs in reverse address order.
        /// </summary>
        public int CompareTo(object obj)
        {
            var port = obj as TcpPort;
            if (port == null || string.IsNullOrEmpty(port.Address))
                return 0;
            if (port.Address == Address)
                return 0;

            return port.Address.CompareTo(Address);
        }

        public string GnssModel { get; set; }

        public override string ToString()
        {
            return Address;
        }

        public bool ValidatePort()
        {
            try
            {
                IPAddress address;

                // An IP literal is accepted without a lookup. Any other text goes to a blocking
                // DNS query. Any exception, including one from a null Address, is logged and gives
                // false.
                if (IPAddress.TryParse(Address.Trim(), out address))
                    return true;

                var hostAddresses = Dns.GetHostAddresses(Address.Trim());
                return hostAddresses.Length > 0;
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                return false;
            }
        }
    }
}
