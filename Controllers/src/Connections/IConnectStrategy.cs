/*
 * Declares the same single ConnectAsync signature as IChannelConnector: transport, channel and
 * main view model.
 */
using System.Threading.Tasks;

using Communication.Transport;

namespace Controllers.Connections
{
    public interface IConnectStrategy
    {
        Task ConnectAsync(TransportBase transport, IConnectionChannel channel, IMainViewModel mainModel);
    }
}
