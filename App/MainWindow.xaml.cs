using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Controllers;

namespace App
{
    /// <summary>
    /// Lists the ports and recent TCP hosts, connects the chosen one as receiver, modem or
    /// terminal, and lists the connected devices. Connecting runs on the UI thread, whose context
    /// the connect strategies continue on.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainViewModel _model = new MainViewModel();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = _model;
        }

        private IPort SelectedPort()
        {
            if (SerialList.SelectedItem is IPort serial) return serial;
            if (UsbList.SelectedItem is IPort usb) return usb;
            if (TcpList.SelectedItem is IPort tcp) return tcp;
            return _model.CommunicationViewModel.GetTcpPort(Address.Text, PortNumber.Text, Password.Password, Raw.IsChecked == true);
        }

        /// <summary>
        /// A pick in one list drops the others' selection, and typing a host drops them all, so
        /// SelectedPort returns what the user chose last.
        /// </summary>
        private void PortPicked(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0) return;
            foreach (var list in new[] { SerialList, UsbList, TcpList })
                if (list != sender) list.SelectedItem = null;
        }

        private void HostTyped(object sender, RoutedEventArgs e) => SerialList.SelectedItem = UsbList.SelectedItem = TcpList.SelectedItem = null;

        private async void ConnectReceiver(object sender, RoutedEventArgs e) => await _model.ConnectGnss(SelectedPort());

        private async void ConnectModem(object sender, RoutedEventArgs e) => await _model.ConnectModem(SelectedPort());

        private async void ConnectTerminal(object sender, RoutedEventArgs e) => await _model.ConnectTerminal(SelectedPort());

        private void Refresh(object sender, RoutedEventArgs e) => _model.CommunicationViewModel.RefreshPorts();

        private async void Disconnect(object sender, RoutedEventArgs e) => await (_model.CurrentDevice?.DisconnectAsync() ?? Task.CompletedTask);

        private async void DisconnectAll(object sender, RoutedEventArgs e) => await _model.DisconnectAll();

        /// <summary>
        /// Disconnects the selected device and takes it off the list (a terminal saves its history).
        /// </summary>
        private void CloseDevice(object sender, RoutedEventArgs e) => _model.RemoveDevice(_model.CurrentDevice);

        private void CloseDevices(object sender, System.EventArgs e) => _model.ClearAll();
    }
}
