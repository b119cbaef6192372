/*
 * Contract for a device view model: disconnecting, removal, naming and connection restore.
 * ModemConnectStrategy calls Finish after the modem's tasks end, then reads whether a reconnect is
 * awaited.
 */
using System.Threading.Tasks;
using Communication;

namespace Controllers
{
    public interface IDeviceViewModel
    {
        void RemoveViewModel();
        void Disconnect();
        Task DisconnectAsync();
        void Finish();
        string ChannelInfo { get; }
        bool Connected { get; }
        string Id { get; }
        ConnectionProtocolType Protocol { get; }
        string CustomName { get; set; }
        void Restore();
        bool CanClose { get; }
        void TryRestoreConnection(string info);
        void FaultRestoreConnection(string message);
        void WaitRestoreConnection(int delay, string info);
    }
}
