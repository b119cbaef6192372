/*
 * Runs a serial-port channel on top of TransportBase. Open and OpenAsync call OpenComPort, which
 * closes any earlier port and builds a new SerialPort from the settings captured at construction;
 * it reports failure only through Error, which both open methods check. Once the port is open,
 * AsyncRead keeps reading its base stream, copies each chunk out of the shared receive buffer and
 * hands it to ProduceAsync, then completes Target when the stream ends or fails. SendBytes writes
 * straight to the port and closes it after a timeout or an I/O error. The driver kind decides
 * whether the baud rate counts as changeable, and that choice shapes both channel description
 * strings.
 */
namespace Communication.Transport
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.IO.Ports;
    using System.Threading.Tasks;
    using Utilities;
    using Constants = Communication.Constants;

    /// <summary>
    /// Переопределенный класс SerialTransport для монитора
    /// </summary>
    public class SerialTransport : TransportBase
    {
        #region Fields

        /// <summary>Порт</summary>
        private SerialPort _comPort;

        /// <summary>Имя порта</summary>
        private readonly string _port;

        /// <summary>Четность порта</summary>
        private readonly Parity _parity;

        /// <summary>Количество битов данных</summary>
        private readonly int _dataBits;

        /// <summary>Стоповые биты</summary>
        private readonly StopBits _stopBits;

        /// <summary>Скорость передачи в бодах</summary>
        private readonly int _baudRate;

        /// <summary>Драйвер</summary>
        protected readonly SerialDriver _driver;

        /// <summary>Размер буфера порта</summary>
        private readonly int _blockSize = Constants.DefaultBlockSize;

        /// <summary>Включена ли линия управления потоком RTS</summary>
        private readonly bool _rtsEnable;

        /// <summary>Кольцевой буфер приемника порта</summary>
        private byte[] _buffer;

        /// <summary>
        /// Данные уже уничтожены или нет
        /// </summary>
        private bool _disposed;

        #region Constructor
        /// <summary>
        /// Passes every setting from the properties object to the field-by-field constructor;
        /// nothing is opened here.
        /// </summary>
        public SerialTransport(SerialProperties properties)
            : this(properties.Port, properties.BaudRate, properties.Parity, properties.DataBits, properties.StopBits,
                   properties.RtsEnable, properties.Driver)
        {
        }

        /// <summary>
        /// Конструктор. Создает экземпляры драйверов по входным параметрам
        /// </summary>
        /// <param name="port"> Имя порта</param>
        /// <param name="baudRate"> Скорость передачи</param>
        /// <param name="parity"> Паритет</param>
        /// <param name="dataBits"> Количество битов данных байта</param>
        /// <param name="stopBits"> Стоповые биты байта</param>
        /// <param name="rtsEnable">The rts enable.</param>
        /// <param name="driver">The driver.</param>
        public SerialTransport(string port, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsEnable,
                               SerialDriver driver) { _port = port; _baudRate = baudRate; _parity = parity; _dataBits = dataBits; _stopBits = stopBits; _rtsEnable = rtsEnable; _driver = driver; }
        #endregion

        #endregion

        #region ITransport implements
        /// <summary>
        /// Информация о канале
        /// </summary>
        public override string ChannelInfo
        {
            // PortName and PortBaudRate are read from the live port, so before OpenComPort has run
            // this yields "Serial: : 0" for a changeable driver.
            get
            {
                // A changeable driver (Ftdi or Serial) shows the current port rate, for example
                // "Serial:COM3 : 9600"; any other driver shows its localized description instead
                // of a rate.
                return
                    IsBaudRateChangable 
                    ? string.Format(CultureInfo.InstalledUICulture, "Serial:{0} : {1}", PortName, PortBaudRate)
                    : string.Format(CultureInfo.InstalledUICulture, "Serial: {0} ({1})", PortName, _driver.GetLocalizedDescription());
            }
        }

        /// <summary>
        /// Информация о канале
        /// </summary>
        public override string RtChannelInfo
        {
            get
            {
                // The changeable case strips every space from ChannelInfo, so "Serial:COM3 : 9600"
                // becomes "Serial:COM3:9600". Other drivers always report 115200, whatever rate
                // the port actually runs at.
                return IsBaudRateChangable
                           ? ChannelInfo.Replace(" ", "")
                           : string.Format(CultureInfo.InstalledUICulture, "Serial:{0}:115200",
                                           PortName);
            }
        }

        /// <summary>
        /// Открывает порт
        /// </summary>
        /// <returns>
        /// Открыт или нет
        /// </returns>
        public override bool Open()
        {
            // Error is cleared first because OpenComPort only writes it in its catch blocks, so a
            // message from an earlier failed attempt would otherwise make this attempt look failed
            // too.
            Error = string.Empty;
            OpenComPort();
            // Success is judged by Error alone. Exceptions other than IOException and
            // UnauthorizedAccessException are not caught by OpenComPort and reach the caller.
            return string.IsNullOrEmpty(Error);
        }

        /// <summary>Асинхронно открывает порт</summary>
        /// <returns>
        /// Удалось ли открыть
        /// </returns>
        public override async Task<bool> OpenAsync()
        {
            Error = string.Empty;
            // Runs the blocking open on the thread pool. Error is read after the await, so it
            // reflects this run.
            await Task.Run(() => OpenComPort());
            return string.IsNullOrEmpty(Error);
        }

        /// <summary>Осторожно! Сразу после отправки порт закрывается</summary>
        /// <param name="bytes">Массив байт для отправки</param>
        public override void SendBytes(byte[] bytes)
        {
            // Nothing is sent if the port was never opened, because _comPort is
            // only assigned by OpenComPort.
            if (_comPort == null || !_comPort.IsOpen)
            {
                return;
            }

            // If bytes is null, the NullReferenceException from bytes.Length falls to the general
            // catch and is only logged.
            try
            {
                _comPort.Write(bytes, 0, bytes.Length);
            }
            catch (TimeoutException exception)
            {
                // A write that outlasts the 500 ms WriteTimeout set in OpenComPort closes the
                // port. IsOpen then turns false, and later sends return at once until the port is
                // reopened.
                Close();
                Logger.TraceError(exception);
            }
            catch (IOException exception)
            {
                Close();
                Logger.TraceError(exception);
            }
            catch (Exception exception)
            {
                // Any other failure is only logged, and the port stays open.
                Logger.TraceError(exception);
            }
        }

        /// <summary>
        /// Асинхронно принимает данные в буфер
        /// </summary>
        public override async Task AsyncRead()
        {
            // Returns without completing Target when there is no open port.
            if (_comPort == null || !_comPort.IsOpen)
            {
                return;
            }

            try
            {
                while (_comPort.BaseStream.CanRead)
                {
                    // Reads at most _blockSize bytes into _buffer, which OpenComPort allocates
                    // with exactly that length.
                    int bytesRead = await _comPort.BaseStream.ReadAsync(_buffer, 0, _blockSize);
                    // A zero-byte read means the stream has ended, so the loop stops and Target is
                    // completed below.
                    if (bytesRead == 0)
                    {
                        break;
                    }

                    // The data is copied out because _buffer is overwritten by the next read, so
                    // each consumer gets its own array of exactly bytesRead bytes.
                    var data = new byte[bytesRead];
                    Buffer.BlockCopy(_buffer, 0, data, 0, bytesRead);
                    // Stores the UTC time of day in milliseconds. At 13:00:00 this is 46,800,000,
                    // and it drops back near 0 after midnight.
                    LastDataTod = DateTime.UtcNow.TimeOfDay.TotalMilliseconds;

                    // Awaiting ProduceAsync before the next read keeps the chunks in arrival
                    // order.
                    await ProduceAsync(data);
                }

                Target.Complete();
            }
            catch (IOException exception)
            {
                // Each handled failure also completes Target, so consumers learn that no more data
                // will come. Other exception types escape from the returned task without
                // completing it.
                Target.Complete();
                Logger.TraceError(exception);
                Console.WriteLine(exception);
            }
            catch (InvalidOperationException exception)
            {
                Target.Complete();
                Logger.TraceError(exception);
                Console.WriteLine(exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                Target.Complete();
                Logger.TraceError(exception);
                Console.WriteLine(exception);
            }
        }

        /// <summary>
        /// Закрывает порт
        /// </summary>
        public override void Close()
        {
            // With no port ever created, this returns before base.Close is reached.
            if (_comPort == null)
            {
                return;
            }

            try
            {
                // An open port has its pending input and output discarded before closing, so bytes
                // that were not yet read or sent are dropped.
                if (_comPort.IsOpen)
                {
                    _comPort.DiscardInBuffer();
                    _comPort.DiscardOutBuffer();
                    _comPort.Close();
                }
                else
                {
                    // A port that exists but is not open is disposed instead.
                    _comPort.Dispose();
                }
            }
            catch (Exception exception)
            {
                // Failures go only to debug output, and base.Close still runs afterwards.
                Debug.WriteLine(exception);
            }

            base.Close();
        }
        #endregion

        #region Binding

        /// <summary>
        /// Открыт или нет порт
        /// </summary>
        public override bool IsOpen { get { return _comPort != null && _comPort.IsOpen; } }

        /// <summary>
        /// Имя порта
        /// </summary>
        public string PortName
        {
            get
            {
                // Returns an empty string until a port has been created.
                if (_comPort != null)
                {
                    return _comPort.PortName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Reads and writes the live port's rate. Without a port it reads 0, and a write is
        /// ignored.
        /// </summary>
        public override int PortBaudRate
        {
            get
            {
                if (_comPort != null)
                {
                    return _comPort.BaudRate;
                }
                return 0;
            }
            set
            {
                if (_comPort != null)
                {
                    _comPort.BaudRate = value;
                }
            }
        }

        /// <summary>
        /// Задает значение хэндшейка
        /// </summary>
        public override void SetHandshake()
        {
            if (_comPort != null)
            {
                // Applies the constructor's rtsEnable flag: RequestToSend handshaking when it is
                // true, no handshaking otherwise.
                _comPort.Handshake = RtsEnable ? Handshake.RequestToSend : Handshake.None;
            }
        }

        /// <summary>
        /// Задает значение скорости
        /// </summary>
        public override void SetBaudRate()
        {
            if (_comPort != null)
            {
                // The configured rate is written only when it differs from the port's current
                // rate.
                if (_comPort.BaudRate != _baudRate)
                {
                    _comPort.BaudRate = _baudRate;
                }
            }
        }

        /// <summary>
        /// Пользовательская скорость
        /// </summary>
        public override int UserBaudRate { get { return _baudRate; } }

        /// <summary>
        /// Включена ли линия управления потоком RTS
        /// </summary>
        public override bool RtsEnable { get { return _rtsEnable; } }

        /// <summary>
        /// Совпадают ли параметры порта с параметрами драйвера
        /// </summary>
        /// <returns></returns>
        public override bool PortMatch()
        {
            // True only when a port exists, its rate equals the configured one, and, if RTS is
            // required, its handshake is RequestToSend. With RTS not required, the handshake is
            // not checked. For example, a port configured at 9600 but running at 19200 gives false
            // until SetBaudRate runs.
            return _comPort != null
                   && _comPort.BaudRate == _baudRate
                   && ((RtsEnable && _comPort.Handshake == Handshake.RequestToSend) || !RtsEnable);
        }

        /// <summary>
        /// This property and the two timeout properties below use _comPort directly, so they throw
        /// NullReferenceException if no port has been created.
        /// </summary>
        public Handshake Handshake
        {
            get { return _comPort.Handshake; }
            set { _comPort.Handshake = value; }
        }

        public int ReadTimeout { get { return _comPort.ReadTimeout; } set { _comPort.ReadTimeout = value; } }

        public int WriteTimeout { get { return _comPort.WriteTimeout; } set { _comPort.WriteTimeout = value; } }
        #endregion

        #region Open
        /// <summary>
        /// Открывает порт компьютера с параметрами полей драйвера
        /// </summary>
        public void OpenComPort()
        {
            // Releases any earlier port first, so the same port name can be opened again.
            Close();
            SerialPort comPort = null;
            try
            {
                // Only settings that differ from the SerialPort defaults (no parity, 8 data bits,
                // one stop bit) are assigned after construction.
                comPort = new SerialPort(_port, _baudRate);
                if (_parity != Parity.None)
                {
                    comPort.Parity = _parity;
                }
                if (_dataBits != 8)
                {
                    comPort.DataBits = _dataBits;
                }
                if (_stopBits != StopBits.One)
                {
                    comPort.StopBits = _stopBits;
                }

                // RTS and DTR are always raised here, whatever _rtsEnable holds. That flag takes
                // effect only through SetHandshake.
                comPort.RtsEnable = true;
                comPort.DtrEnable = true;
                // The driver read buffer, _buffer and each ReadAsync in AsyncRead all use the same
                // _blockSize.
                comPort.ReadBufferSize = _blockSize;
                comPort.Open();
                // This 500 ms limit bounds how long SendBytes can block before its
                // TimeoutException handler closes the port.
                comPort.WriteTimeout = 500;
                // Only a port whose Open call succeeded replaces _comPort. Close does not clear
                // the field, so after a failed attempt _comPort still holds the earlier port.
                _comPort = comPort;
                if (_comPort != null)
                {
                    // Drops any stale bytes on the fresh port and allocates the receive buffer
                    // that AsyncRead fills.
                    _comPort.DiscardInBuffer();
                    _comPort.DiscardOutBuffer();
                    _buffer = new byte[_blockSize];
                }
                // Clearing the local marks success, so the finally block does not close the port
                // that has just been stored.
                comPort = null;
            }
            catch (IOException exception)
            {
                // Setting Error makes Open and OpenAsync return false.
                Error = exception.Message;
                Logger.TraceError(exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                Error = exception.Message;
                Logger.TraceError(exception);
            }
            finally
            {
                // Closes a port that was built but whose setup or Open call threw.
                if (comPort != null)
                {
                    comPort.Close();
                }
            }
        }
        #endregion

        #region Driver
        /// <summary>
        /// Перестраивает или нет драйвер для работы
        /// </summary>
        public override bool IsBaudRateChangable { get { return _driver == SerialDriver.Ftdi || _driver == SerialDriver.Serial; } }

        /// <summary>
        /// Обычный
        /// </summary>
        public override bool IsSerial { get { return _driver == SerialDriver.Serial; } }

        /// <summary>
        /// С изменяемой скоростью
        /// </summary>
        public override bool IsFtdi { get { return _driver == SerialDriver.Ftdi; } }

        /// <summary>
        /// True only for the FtdiSerial driver, which IsBaudRateChangable does not count as
        /// changeable.
        /// </summary>
        public override bool IsFtdiSerial { get { return _driver == SerialDriver.FtdiSerial; } }

        /// <summary>
        /// Блютус
        /// </summary>
        public override bool IsBlt { get { return _driver == SerialDriver.Bluetooth; } }

        /// <summary>
        /// Обычный usb
        /// </summary>
        public override bool IsUsb { get { return _driver == SerialDriver.Usb || _driver == SerialDriver.BuiltInUsb; } }

        /// <summary>
        /// Новый USB драйвер
        /// </summary>
        public override bool IsNewUsb { get { return _driver == SerialDriver.BuiltInUsb; } }
        #endregion

        /// <summary>Dispose</summary>
        /// <param name="disposing"> The disposing. </param>
        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated calls skip the port disposal. The port is disposed only on
            // managed disposal, and base.Dispose runs on every call.
            if (!_disposed)
            {
                if (disposing && _comPort != null)
                {
                    _comPort.Dispose();
                }
                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
