/*
 * Holds the device view models and the communication view model. The connect strategies use it to
 * add terminal, modem and GNSS view models, to stop a pending connection by last device, to look
 * up custom names by UUID, and to remove a GNSS session once its tasks end.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Controllers.Modem;
using Controllers.Receiver;
using Utilities;

namespace Controllers
{
    public interface IMainViewModel
    {
        void AddTerminalViewModel(Controllers.Terminal.TerminalViewModel terminalModel);
        Task AddModemViewModel(ModemViewModel modemViewModel);
        Task AddGnssViewModel(GnssConnectionModel gnssiewModel);
        void RemoveDevice(IDeviceViewModel model);
        Task<IDeviceViewModel[]> DisconnectAll();
        void ClearAll();
        Task RemoveGnssSession(UUID uuid, IConnectionChannel channel);
        CommunicationViewModel CommunicationViewModel { get; }
        ObservableCollection<IDeviceViewModel> Devices { get; }
        IDeviceViewModel CurrentDevice { get; }
        string GetCustomName(UUID uuid);
        void StopConnecting(string lastDevice);
    }
}
