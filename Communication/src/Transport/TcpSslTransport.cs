namespace Communication.Transport
{
    using System.IO;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using Utilities;
    using Constants = Communication.Constants;

    /// <summary>The tcp ssl transport.</summary>
    public class TcpSslTransport : TcpTransport
    {
        private SslStream _stream;
        private bool _disposed;

        /// <summary>Gets the stream.</summary>
        protected override Stream Stream { get { return _stream; } }

        /// <summary>Initializes a new instance of the <see cref="TcpSslTransport"/> class.</summary>
        /// <param name="address">The address.</param>
        /// <param name="port">The port.</param>
        /// <param name="logicalPort">The logical port.</param>
        /// <param name="password">The password.</param>
        /// <param name="raw">if set to <c>true</c> [raw].</param>
        public TcpSslTransport(string address, int port, string logicalPort, string password, bool raw)
            : base(address, port, logicalPort, password, raw)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="TcpSslTransport"/> class.</summary>
        /// <param name="properties">The properties.</param>
        public TcpSslTransport(TcpProperties properties)
            : base(properties)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="TcpSslTransport"/> class.</summary>
        /// <param name="client">The client.</param>
        public TcpSslTransport(TcpClient client)
            : base(client)
        {
        }

        /// <summary>The get stream.</summary>
        protected override void GetStream()
        {
            // The SslStream owns the TCP stream (leaveInnerStreamOpen is false), so closing it
            // also closes the socket stream.
            var sslStream = new SslStream(TcpClient.GetStream(), false, ValidateServerCertificate, null);
            // The handshake validates the certificate against Address, so the certificate name
            // must match the host name or IP used to connect.
            sslStream.AuthenticateAsClient(Address);
            _stream = sslStream;
        }

        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The certificate is accepted only when there are no policy errors, such as name
            // mismatch or an untrusted chain.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>Gets the channel info.</summary>
        public override string ChannelInfo
        {
            get {  return base.ChannelInfo + ", " + Constants.SslProperty; }
        }

        /// <summary>The dispose.</summary>
        /// <param name="disposing">The disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing && _stream != null)
            {
                // The SSL stream is closed before base.Dispose shuts down the socket and closes
                // the client.
                Stream.Close();
            }
            _disposed = true;
            base.Dispose(disposing);
        }
    }
}
