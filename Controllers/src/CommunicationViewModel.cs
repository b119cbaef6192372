using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Controllers.Connections;

namespace Controllers
{
    /// <summary>
    /// The ports the main window lists: serial and USB ports found on this machine, the recent TCP
    /// hosts from the settings (newest first), and one ConnectionChannel per port used.
    /// </summary>
    public class CommunicationViewModel
    {
        public CommunicationViewModel()
        {
            TcpPorts = new ObservableCollection<TcpPort>(Config.Instance.LastTcpConnections ?? new List<TcpPort>());
            RefreshPorts();
        }

        public ObservableCollection<ComPort> SerialPorts { get; } = new ObservableCollection<ComPort>();
        public ObservableCollection<UsbPort> UsbPorts { get; } = new ObservableCollection<UsbPort>();
        public ObservableCollection<TcpPort> TcpPorts { get; }
        public ObservableCollection<ConnectionChannel> Channels { get; } = new ObservableCollection<ConnectionChannel>();

        /// <summary>
        /// Lists the serial and USB ports again. Both lists come from Windows calls; where those
        /// fail, ConnectionUtils logs it and the list stays empty.
        /// </summary>
        public void RefreshPorts()
        {
            SerialPorts.Clear();
            foreach (var port in ConnectionUtils.GetSerPorts().OrderBy(p => p))
                SerialPorts.Add(port);
            UsbPorts.Clear();
            foreach (var port in ConnectionUtils.GetUsbPorts().OrderBy(p => p))
                UsbPorts.Add(port);
        }

        /// <summary>
        /// The recent host with this address and port, taking the password and raw flag given now,
        /// or a new one (it joins the list when a receiver connects on it).
        /// </summary>
        public TcpPort GetTcpPort(string address, string port, string password = null, bool raw = false)
        {
            var tcpPort = TcpPorts.FirstOrDefault(p => p.Address == address && p.Port == port) ?? new TcpPort { Address = address, Port = port };
            tcpPort.Password = password;
            tcpPort.Raw = raw;
            return tcpPort;
        }

        public ConnectionChannel GetChannel(IPort port)
        {
            var channel = Channels.FirstOrDefault(c => c.Port == port);
            if (channel == null)
                Channels.Add(channel = new ConnectionChannel(port));
            return channel;
        }
    }
}
