/*
 * Runs a TCP channel on top of TransportBase. Open and OpenAsync create a new TcpClient, connect,
 * and then call the virtual GetStream hook, which subclasses such as TcpSslTransport override to
 * wrap the network stream. Once IsOpen is set, AsyncRead passes chunks from Stream to
 * ProduceAsync, and Login and Password send newline-terminated ASCII lines through Send. Closing
 * runs Close, then TcpClientClose, which shuts the socket down before closing the client. The
 * IsOpen and _disposed flags turn repeated closes and disposals into no-ops.
 */
namespace Communication.Transport
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;
    using Utilities;

    /// <summary>Переопределенный класс TcpTransport для монитора</summary>
    public class TcpTransport : TransportBase
    {
        /// <summary>
        /// Replaced by every Open call, or supplied already connected by the TcpClient constructor.
        /// </summary>
        protected TcpClient TcpClient;

        /// <summary>Данные уже уничтожены или нет</summary>
        private bool _disposed;

        /// <summary>Gets or sets a value indicating whether raw.</summary>
        public bool Raw{get; set;}

        #region Fields
        /// <summary>Адрес</summary>
        protected readonly string Address;

        /// <summary>Порт</summary>
        private readonly int _port;

        /// <summary>Gets the stream.</summary>
        protected virtual Stream Stream { get { return TcpClient.GetStream(); } }

        /// <summary>Логический порт</summary>
        private readonly string _logicalPort = string.Empty;

        /// <summary>Пароль</summary>
        private readonly string _password = string.Empty;

        /// <summary>Размер буфера порта</summary>
        private const int BlockSize = 4096;

        /// <summary>
        /// A single 4096-byte receive buffer, reused by every read in AsyncRead.
        /// </summary>
        private readonly byte[] _buffer = new byte[BlockSize];

        #endregion

        #region Constructor
        /// <summary>Конструктор. Создает класс с параметрами входных полей</summary>
        public TcpTransport(string address, int port, string logicalPort, string password, bool raw)
        {
            // Only stores the settings; no connection is made until Open or OpenAsync.
            Address = address;
            _port = port;
            _logicalPort = logicalPort;
            _password = password;
            Raw = raw;
        }

        public TcpTransport(TcpProperties properties)
            : this(properties.Address, properties.Port, properties.LogicalPort, properties.Password, properties.Raw)
            {}

        /// <summary>Конструктор. Создает класс с параметрами входных полей</summary>
        public TcpTransport(TcpClient client)
        {
            // The client is taken as already connected, so IsOpen is set without connecting.
            // Address and _port keep their defaults, which makes ChannelInfo show an empty address
            // and port 0.
            TcpClient = client;
            IsOpen = true;
        }
        #endregion

        #region ITransport implements

        /// <summary>Открывает канал</summary>
        /// <returns>
        /// Открылось или нет
        /// </returns>
        public override async Task<bool> OpenAsync()
        {
            // A fresh client is made for every open attempt.
            TcpClient = new TcpClient { ExclusiveAddressUse = true };
            IsOpen = await OpenTcpPortAsync();
            return IsOpen;
        }

        /// <summary>Открывает канал</summary>
        /// <returns>
        /// Открылось или нет
        /// </returns>
        public override bool Open()
        {
            TcpClient = new TcpClient { ExclusiveAddressUse = true };

            // OpenTcpPort swallows its exceptions without setting Error, so here a failure shows
            // only as a false result.
            IsOpen = OpenTcpPort();
            return IsOpen;
        }

        /// <summary>Отправляет массив байт</summary>
        /// <param name="bytes">Массив байт для отправки</param>
        public override void SendBytes(byte[] bytes)
        {
            if (!IsOpen)
            {
                return;
            }
            // Writes through Stream, which is the SslStream in the SSL subclass. Write exceptions
            // are not caught and reach the caller.
            Stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Задает логин</summary>
        public override void Login()
        {
            // With no logical port, only a bare newline is sent. Otherwise a logical port of "5"
            // is sent as "5\n".
            if (string.IsNullOrEmpty(_logicalPort))
            {
                Send(Encoding.ASCII.GetBytes("\n"));
            }
            else
            {
                Send(Encoding.ASCII.GetBytes(_logicalPort + "\n"));
            }
        }

        /// <summary>Задает пароль. Пароль указывается по умолчанию в properties.</summary>
        public override void Password()
        {
            // ASCII encoding turns any character outside ASCII in the password into '?'.
            Send(Encoding.ASCII.GetBytes(_password + "\n"));
        }

        /// <summary>Информация о канале</summary>
        public override string ChannelInfo
        {
            // With address "host", port 23 and an empty logical port, the text "TCP host:23, " is
            // trimmed to "TCP host:23," and then to "TCP host:23".
            get { return string.Format(CultureInfo.CurrentCulture, "TCP {0}:{1}, {2}", Address, _port, _logicalPort)
                    .Trim().Trim(','); }
        }

        /// <summary>Информация о канале</summary>
        public override string RtChannelInfo
        {
            get
            {
                string hostName;
                // Only DNS names are resolved; IP literals are used as they are.
                if (Uri.CheckHostName(Address) == UriHostNameType.Dns)
                {
                    // The DNS lookup runs on every read of this property, and a SocketException
                    // from it is not caught.
                    IPHostEntry hostEntry = Dns.GetHostEntry(Address);
                    hostName = hostEntry.AddressList.Length > 0 ? hostEntry.AddressList[0].ToString() : Address;
                }
                else
                {
                    hostName = Address;
                }
                return string.Format(CultureInfo.CurrentCulture, "TCP:{0}:{1}:{2}:{3}", hostName, _port,
                                     LogicalPort == 0 ? string.Empty : LogicalPort.ToString(), _password).Trim().Trim(':');
            }
        }

        /// <summary>
        /// Открывает проходной порт
        /// </summary>
        /// <returns>
        /// удалось открыть или нет
        /// </returns>
        public bool OpenTcpPort()
        {
            try
            {
                // GetStream runs only after the connect succeeds; in the SSL subclass it performs
                // the handshake. Any failure returns false.
                TcpClient.Connect(Address, _port);
                GetStream();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Открывает проходной порт
        /// </summary>
        /// <returns>
        /// удалось открыть или нет
        /// </returns>
        public async Task<bool> OpenTcpPortAsync()
        {
            try
            {
                // Same sequence as OpenTcpPort, but failures are logged and stored in Error.
                await TcpClient.ConnectAsync(Address, _port);
                GetStream();
                return true;
            }
            catch (SocketException exception)
            {
                Logger.TraceError(exception);
                Error = exception.Message;
                return false;
            }
            catch (Exception exception)
            {
                Logger.TraceError(exception);
                Error = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Асинхронно принимает данные в буфер
        /// </summary>
        public override async Task AsyncRead()
        {
            try
            {
                // Returns without completing Target when the transport is disposed or not open.
                if (_disposed || !IsOpen)
                {
                    return;
                }

                // IsOpen is checked again on every pass, so a close from elsewhere stops the loop
                // before the next read.
                while (IsOpen && Stream.CanRead)
                {
                    int bytesRead = 0;
                    bytesRead = await Stream.ReadAsync(_buffer, 0, BlockSize);

                    // A zero-byte read means the remote side closed the stream.
                    if (bytesRead == 0)
                    {
                            break;
                    }
                    var data = new byte[bytesRead];
                    // The data is copied out because _buffer is overwritten by the next read.
                    Buffer.BlockCopy(_buffer, 0, data, 0, bytesRead);
                    // Records the UTC time of day in milliseconds, which drops back near 0 after
                    // midnight.
                    LastDataTod = DateTime.UtcNow.TimeOfDay.TotalMilliseconds;
                    // Awaiting ProduceAsync before the next read keeps the chunks in order.
                    await ProduceAsync(data);
                }
                Target.Complete();
            }
            catch (SocketException exception)
            {
                // Socket and disposed-object failures close the transport but do not complete
                // Target. Every other exception completes Target and leaves the connection alone.
                Close();
                Logger.TraceError(exception);
            }
            catch (ObjectDisposedException exception)
            {
                Close();
                Logger.TraceError(exception);
            }
            catch (Exception exception)
            {
                Target.Complete();
                Logger.TraceError(exception);
            }
        }

        /// <summary>
        /// Called after every successful connect. This default does nothing, so Stream falls back
        /// to the client's network stream.
        /// </summary>
        protected virtual void GetStream()
        {}

        /// <summary>
        /// Закрывает порт
        /// </summary>
        public override void Close()
        {
            // Both conditions make repeated calls no-ops, so base.Close runs only when an open
            // transport is closed.
            if (_disposed || !IsOpen)
            {
                return;
            }
            Logger.TraceInfo("Tcp Close " + ChannelInfo);
            TcpClientClose();
            base.Close();
        }

        /// <summary>
        /// Закрывает проходной порт
        /// </summary>
        private void TcpClientClose()
        {
            if (!IsOpen)
            {
                return;
            }
            // IsOpen is cleared first, so a reentrant call returns at the guard above.
            IsOpen = false;
            // Both directions of the socket are shut down before the client is closed.
            SocketClose();
            ClientClose();
        }

        /// <summary>
        /// Закрывает сокет
        /// </summary>
        private void SocketClose()
        {
            Logger.TraceInfo("SocketClose ");
            if (_disposed)
            {
                return;
            }
                try
                {
                    if (TcpClient == null || TcpClient.Client == null)
                    {
                        return;
                    }
                    TcpClient.Client.Shutdown(SocketShutdown.Both);
                }
                catch (Exception exception)
                {
                    // A failed shutdown is only logged, and ClientClose still runs after it.
                    Logger.TraceError(exception);
                }
        }

        /// <summary>
        /// Закрывает клиент
        /// </summary>
        private void ClientClose()
        {
            if (_disposed)
            {
                return;
            }
            Logger.TraceInfo("ClientClose ");
            try
            {
                if (TcpClient == null)
                {
                    return;
                }
                // Closes the client. IsOpen is cleared again here even though TcpClientClose
                // already cleared it.
                TcpClient.Close();
                IsOpen = false;
            }
            catch (Exception exception)
            {
                Logger.TraceError(exception);
            }
        }

        #endregion

        /// <summary>Dispose</summary>
        /// <param name="disposing">The disposing.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the first call closes the connection and forwards to base.Dispose; later calls
            // return at once.
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                TcpClientClose();
            }
            _disposed = true;
            base.Dispose(disposing);
        }
    }
}
