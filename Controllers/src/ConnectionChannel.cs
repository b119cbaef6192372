/*
 * Wraps one IPort as a connection channel that holds its session, its observed state and its
 * serial settings, and raises PropertyChanged for State and BaudRate. As an IObserver<PortState>
 * it passes each notification to an internal PortObserver and republishes that observer's Last
 * value as State. A non-zero CurrentBaudRate reported by the port replaces BaudRate, and
 * completion restores the port's default rate. Baud rate and RTS apply only to a ComPort:
 * GetConnectionSet writes them into the set's properties, and the default, modem, store and
 * restore helpers do nothing for other port types.
 */
using System;
using System.Threading.Tasks;
using Controllers.Connections;
using Utilities;
using Communication;
using NetInterfaces;

namespace Controllers
{
    public class ConnectionChannel: IConnectionChannel, IObserver<PortState>, System.ComponentModel.INotifyPropertyChanged
    {
        // ReSharper disable once MemberCanBePrivate.Global
        public IClosableSession Session { get; set; }
        // ReSharper disable once MemberCanBePrivate.Global
        public IPort Port { get; private set;} 
        public ConnectionChannelType Type { get { return Port.Type;} }

        #region Observer

        #region Change notification

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Both start in ERROR until the first port notification arrives.
        /// </summary>
        private PortState _state = new PortState{State = ConnectionState.ERROR}; //device state
        private PortObserver _observer = new PortObserver {Last = new PortState { State = ConnectionState.ERROR }};

        public PortState State
        {
            get { return _state; }
            set
            {
                _state = value;
                RaisePropertyChanged("State");
            }
        }

        private int _baudRate = 115200;
        public int BaudRate
        {
            get {
                return _baudRate;
            }
            set
            {
                _baudRate = value;
                RaisePropertyChanged("BaudRate");
            }
        } 
        #endregion

        #region Restore params

        /// <summary>
        /// 6000 and 12 match the values that RestoreParams.Reset sets.
        /// </summary>
        public RestoreParams RestoreParams { get; set; } = new RestoreParams{Timeout = 6000, Attempts = 12};
        #endregion
        public bool RtsEnable { get; set; }

        public string LastDevice { get; set; }

        public ConnectionChannel(IPort port)
        {
            Port = port;
            RtsEnable = true;
            SetDefaultBaudRate();
        }

        public void SetDefaultBaudRate()
        {
            var comPort = Port as ComPort;
            if (comPort == null)
            {
                return;
            }
            // Example: a port with service FTSER2K and "GNSS Receiver" in its description gets
            // 3000000 on a CP210xBLT driver and 1500000 otherwise; every other COM port gets
            // 115200.
            if (comPort.Service == "FTSER2K" && comPort.Description.Contains("GNSS Receiver"))
            {
                BaudRate = (comPort.Driver == SerialDriver.CP210xBLT) ? 3000000 : 1500000;
            }
            else
            {
                BaudRate = 115200;
            }
        }

        public void SetModemBaudRate()
        {
            var comPort = Port as ComPort;
            if (comPort == null)
            {
                return;
            }
            BaudRate = 115200;
        }
        
        /// <summary>
        /// Returns 0 for a non-COM port; RestoreBaudRate ignores its argument for such ports, so
        /// the pair round-trips either way.
        /// </summary>
        public int StoreBaudRate()
        {
            var comPort = Port as ComPort;
            if (comPort == null)
            {
                return 0;
            }
            return BaudRate;
        }

        public void RestoreBaudRate(int baudRate)
        {
            var comPort = Port as ComPort;
            if (comPort == null)
            {
                return;
            }
            BaudRate = baudRate;
        }

        public ConnectionSet GetConnectionSet()
        {
            var connectionSet = Port.ConnectionSet;
            
            var comPort = Port as ComPort;
            if (comPort != null)
            {
                // Both are written as strings, for example "115200" and "True"; other port types
                // get their set back without these entries.
                connectionSet.Properties[Communication.Constants.BaudRateProperty] = BaudRate.ToString();
                connectionSet.Properties[Communication.Constants.RtsEnableProperty] = RtsEnable.ToString();
            }
            return connectionSet;
        }

        public void OnNext(PortState value)
        {
            _observer.OnNext(value);
            // State is read back from the observer rather than taken from value, so it reflects
            // whatever PortObserver keeps as Last.
            State = _observer.Last;
            // A zero rate leaves the current BaudRate unchanged.
            if (State.CurrentBaudRate != 0)
            {
                BaudRate = State.CurrentBaudRate;
            }
        }

        public void OnError(Exception error)
        {
            // Errors do not update State or BaudRate.
            _observer.OnError(error);
        }

        public void OnCompleted()
        {
            _observer.OnCompleted();
            State = _observer.Last;
            // Going back to the default rate means the next connection starts from it rather than
            // from a rate the port last reported.
            SetDefaultBaudRate();
        }

        public async Task CloseAsync()
        {
            if (Session != null)
                await Session.CloseSessionAsync();
        }

        public bool IsRestorable { get; set; }
        public bool DelayRestore { get; set; }
        public bool IsModemRestorable { get; set; }
    }
}
