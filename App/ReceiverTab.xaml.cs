using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AuxControls;
using Controllers.Receiver;
using Gnss;
using Gnss.Greis;
using Gnss.Messages;

namespace App
{
    /// <summary>
    /// The receiver tab of the receiver's screen: its identity and info, a command line whose
    /// replies are shown, the maintenance commands, its interfaces and its output ports (with a
    /// message set stored for a port), the daisy chain, Bluetooth pairing, the antenna's free event
    /// and the base parameters. Each handler calls the receiver view model and shows its reply or
    /// error below.
    /// </summary>
    public partial class ReceiverTab : UserControl
    {
        public ReceiverTab()
        {
            InitializeComponent();
        }

        private IGnssViewModel Receiver => DataContext as IGnssViewModel;

        /// <summary>
        /// Shows what a job returns; a job that throws shows its message.
        /// </summary>
        private async Task Show(Func<Task<string>> job)
        {
            if (Receiver == null) return;
            try
            {
                reply.Text = await job();
            }
            catch (Exception ex)
            {
                reply.Text = ex.Message;
            }
        }

        private async void ShowInfo(object sender, RoutedEventArgs e) => await Show(() => Receiver.GetTotalInfo());

        private async void ShowAllParameters(object sender, RoutedEventArgs e) => await Show(() => Receiver.GetAllParameters());

        /// <summary>
        /// Sends the command line (one GREIS command a line) and shows the receiver's replies; the
        /// error text of the first command that failed comes with them.
        /// </summary>
        private async void SendCommand(object sender, RoutedEventArgs e) => await Show(async () =>
        {
            var commands = command.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(c => (IGreisCommand)GreisParamUtilities.Parse(c)).ToArray();
            if (commands.Length == 0) return string.Empty;
            var replies = await Receiver.GetParams(commands);
            var text = string.Join(Environment.NewLine, replies.Select(r => r.Raw.Trim()));
            return replies.Length < commands.Length ? text + Environment.NewLine + "error" : text;
        });

        /// <summary>
        /// A maintenance command's result: the receiver's error, or OK.
        /// </summary>
        private async Task Maintain(Func<Task<string>> job) => await Show(async () =>
        {
            var error = await job();
            return string.IsNullOrEmpty(error) ? "OK" : error;
        });

        private async void ResetReceiver(object sender, RoutedEventArgs e) => await Maintain(() => Receiver.ResetReceiver());

        private async void ResetRtk(object sender, RoutedEventArgs e) => await Maintain(() => Receiver.ResetRtk());

        private async void InitParam(object sender, RoutedEventArgs e) => await Maintain(() => Receiver.InitParam());

        private async void ClearNVRam(object sender, RoutedEventArgs e) => await Maintain(() => Receiver.ClearNVRam());

        /// <summary>
        /// Initialising the file system removes every file: asked first.
        /// </summary>
        private async void InitFs(object sender, RoutedEventArgs e)
        {
            if (Receiver != null && UIUtilities.InitFileSystemConfirmation(Receiver.InfoParams.FileCount))
                await Maintain(() => Receiver.InitFs());
        }

        private async void ShowInterfaces(object sender, RoutedEventArgs e) => await Show(async () =>
            string.Join(Environment.NewLine, (await Receiver.GetDeviceStatesAsync()).Select(i => i.Symbol + ": " + i.State)));

        private async void RefreshPorts(object sender, RoutedEventArgs e) => await Maintain(() => Receiver.RefreshPorts());

        /// <summary>
        /// Stops the output on the selected port, then reads the ports again.
        /// </summary>
        private async void StopPort(object sender, RoutedEventArgs e)
        {
            if (ports.SelectedItem is PortOut port)
                await Maintain(async () => await Receiver.DmPort("/" + port.Name) + await Receiver.RefreshPorts());
        }

        private async void StopAllPorts(object sender, RoutedEventArgs e) => await Maintain(async () => await Receiver.DmAllPorts() + await Receiver.RefreshPorts());

        /// <summary>
        /// Reads the receiver's predefined message sets and shows each with its messages; the
        /// errors of sets that failed come first.
        /// </summary>
        private async void ShowMessageSets(object sender, RoutedEventArgs e) => await Show(async () =>
        {
            var error = await Receiver.GetPredifSetsMessages();
            var sets = Receiver.PortsOut.PredifSets.Select(s => s.Name + ": " + s.Description);
            return string.Join(Environment.NewLine, new[] { error }.Concat(sets).Where(l => !string.IsNullOrEmpty(l)));
        });

        /// <summary>
        /// The sets a port can be given: predefined, base corrections and custom.
        /// </summary>
        private void ListMessageSets(object sender, EventArgs e)
        {
            if (Receiver != null)
                messageSets.ItemsSource = Receiver.PortsOut.PredifSets.Cast<MsgSet>()
                    .Concat(Receiver.PortsOut.BaseCorrectionSets).Concat(Receiver.PortsOut.CustomSets).ToList();
        }

        /// <summary>
        /// Stores the chosen set for the selected port to output later, then reads the ports again.
        /// </summary>
        private async void StoreDeferredSet(object sender, RoutedEventArgs e)
        {
            if (ports.SelectedItem is PortOut port && messageSets.SelectedItem is MsgSet set)
                await Maintain(() =>
                {
                    Receiver.StoreDefferMsgSet(port.Name, set);
                    return Receiver.RefreshPorts();
                });
        }

        private async void ClearDeferredSets(object sender, RoutedEventArgs e) => await Maintain(() =>
        {
            Receiver.ClearAllDefferMsgSets();
            return Receiver.RefreshPorts();
        });

        /// <summary>
        /// Chains the selected channel to the receiver's modem; off ends the chain of the channel chained.
        /// </summary>
        private async void DaisyChainOn(object sender, RoutedEventArgs e)
        {
            if (channels.SelectedItem is SessionInfo channel)
                await Maintain(async () => await Receiver.DaisyChainOnAsync(channel) ? null : "error");
        }

        private async void DaisyChainOff(object sender, RoutedEventArgs e) =>
            await Maintain(async () => await Receiver.DaisyChainOffAsync(Receiver.DaisyChaned?.CurTerm ?? string.Empty) ? null : "error");

        private async void ShowBltPairing(object sender, RoutedEventArgs e) => await Show(async () =>
            "Bluetooth paired: " + await Receiver.CheckBltPaired() + ", waiting pairing: " + await Receiver.CheckWaitingPairing());

        private async void SendFreeEvent(object sender, RoutedEventArgs e) => await Maintain(async () =>
            await Receiver.SendFreeEvent(siteName.Text, antennaType.Text, antennaHeight.Text, antennaSlant.IsChecked == true) ? null : "error");

        private async void ReadBaseParams(object sender, RoutedEventArgs e) => await Maintain(async () =>
        {
            await Receiver.GetBaseParams();
            return null;
        });
    }
}
