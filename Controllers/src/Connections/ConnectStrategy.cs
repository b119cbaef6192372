/*
 * Abstract base that leaves ConnectAsync (transport, channel, main view model) for each connect
 * strategy to implement.
 */
using Communication;
using Communication.Transport;
using System.Threading.Tasks;
using LocalResources.Properties;

namespace Controllers.Connections
{
    public abstract class ConnectStrategy : IConnectStrategy
    {
        public abstract Task ConnectAsync(TransportBase transport, IConnectionChannel channel, IMainViewModel mainModel);
    }
}
