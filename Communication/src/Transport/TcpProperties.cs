/*
 * Turns a string dictionary of settings into TCP connection settings and formats them for display
 * and as an address string. ParseProperty requires the address, logical port, password and SSL
 * keys. The port and raw keys are optional. Any failure is rethrown as one exception whose message
 * names the TCP connection. GetAddressString resolves the host through DNS, falls back to the
 * configured address, and appends the port and password.
 */
namespace Communication.Transport
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Net.Sockets;
    using LocalResources.Properties;
    using Utilities;
    using Constants = Communication.Constants;

    /// <summary>Настройки канала passive</summary>
    public class TcpProperties : IChannelInfo
    {
        /// <summary>Gets the address.</summary>
        public string Address
        {
            get { return _address; }
            private set { _address = value; }
        }

        /// <summary>Gets the port.</summary>
        public int Port
        {
            get { return _port; }
            private set { _port = value; }
        }

        /// <summary>
        /// Plain backing fields are used because ParseProperty passes them straight to TryGetValue
        /// and int.TryParse as out arguments, which properties cannot be.
        /// </summary>
        private string _address;
        private int _port;

        /// <summary>Gets the logical port.</summary>
        public string LogicalPort
        {
            get { return _logicalPort; }
            private set { _logicalPort = value; }
        }

        private string _logicalPort;

        /// <summary>Gets the password.</summary>
        public string Password
        {
            get { return _password; }
            private set { _password = value; }
        }

        private string _password;

        /// <summary>Парсинг данных</summary>
        /// <param name="properties">The properties.</param>
        public static TcpProperties ParseProperty(Dictionary<string, string> properties)
        {
            // Fields are filled step by step on this instance, and it is only returned if every
            // step succeeds.
            var result = new TcpProperties();
            try
            {
                string tempPort;
                properties.TryGetValue(Constants.PortProperty, out tempPort);
                // The port is optional: a missing or non-numeric value (for example "80a") leaves
                // Port at 0, because int.TryParse writes 0 when it fails.
                int.TryParse(tempPort, out result._port);
                // These three keys must be present, but their values may be empty.
                if (!properties.TryGetValue(Constants.AddressProperty, out result._address))
                {
                    throw new Exception(
                        string.Format(CultureInfo.CurrentCulture, Resources.NotValidProperty, Constants.AddressProperty));
                }
                if (!properties.TryGetValue(Constants.LogicalPortProperty, out result._logicalPort))
                {
                    throw new Exception(
                        string.Format(CultureInfo.CurrentCulture, Resources.NotValidProperty, Constants.LogicalPortProperty));
                }
                if (!properties.TryGetValue(Constants.PasswordProperty, out result._password))
                {
                    throw new Exception(
                        string.Format(CultureInfo.CurrentCulture, Resources.NotValidProperty, Constants.PasswordProperty));
                }
                string raw;
                // Raw defaults to false when the key is missing or empty. Otherwise bool.Parse
                // accepts only "true" or "false" in any letter case, so a value such as "1" throws
                // and is reported by the catch below.
                if (!properties.TryGetValue(Constants.RawProperty, out raw) || string.IsNullOrEmpty(raw))
                {
                    result.Raw = false;
                }
                else
                {
                    result.Raw = bool.Parse(raw);
                }
                string ssl;
                // The SSL key must be present, but an empty value means SSL is off.
                if (!properties.TryGetValue(Constants.SslProperty, out ssl))
                {
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.NotValidProperty, Constants.SslProperty));
                }
                result.Ssl = !string.IsNullOrEmpty(ssl) && bool.Parse(ssl);
            }
            catch (Exception exception)
            {
                // Every failure, including format errors from bool.Parse, becomes a plain
                // Exception whose message embeds the original message; the original exception is
                // not attached.
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.ConnectionSettingsParseError,
                                                  Constants.TcpConnectionName, exception.Message));
            }
            return result;
        }

        /// <summary>Gets the channel info.</summary>
        public string ChannelInfo
        {
            // Port prints as 0 when it was not parsed, and the SSL flag prints as "on" or "off".
            get { return string.Format(CultureInfo.CurrentCulture, "TCP {0}:{1}, {2}, {3}:{4}", Address, Port, LogicalPort, Constants.SslProperty, Ssl ? "on" : "off"); }
        }

        /// <summary>The get address string.</summary>
        public string GetAddressString()
        {
            string hostName = Address;
            try
            {
                // The first resolved address is used. Its address family depends on the order DNS
                // returns.
                IPHostEntry hostEntry = Dns.GetHostEntry(Address);
                if (hostEntry.AddressList.Length > 0)
                {
                    hostName = hostEntry.AddressList[0].ToString();
                }
            }
            catch (SocketException exception)
            {
                // Only SocketException is caught. On a lookup failure the unresolved Address is
                // used.
                Logger.TraceError(exception);
            }
            // Produces "TCP:host:port:password" with invariant formatting, so the password is part
            // of the returned string.
            return string.Format(CultureInfo.InvariantCulture, "TCP:{0}:{1}:{2}", hostName, Port, Password);
        }

        /// <summary>Признак того, что канал передает raw-данные без эха, меню и паролей</summary>
        public bool Raw{get; private set;}

        /// <summary>Признак того, что канал работает по шифрованному протоколу</summary>
        public bool Ssl{get; set;}
    }
}
