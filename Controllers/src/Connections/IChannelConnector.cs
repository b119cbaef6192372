/*
 * Declares one asynchronous call that connects a channel over a transport and registers the
 * outcome with the main view model.
 */
using System.Threading.Tasks;

using Communication.Transport;

namespace Controllers.Connections
{
    public interface IChannelConnector
    {
        Task ConnectAsync(TransportBase transport, IConnectionChannel channel, IMainViewModel mainModel);
    }
}
