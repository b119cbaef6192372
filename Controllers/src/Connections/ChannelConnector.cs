/*
 * Forwards a connect request to whichever IConnectStrategy was last passed to SetStrategy, and
 * skips it when the transport is null.
 */
using Communication.Transport;
using System.Threading.Tasks;

namespace Controllers.Connections
{
    public class ChannelConnector : IChannelConnector
    {
        private IConnectStrategy _strategy;

        public void SetStrategy(IConnectStrategy strategy)
        {
            _strategy = strategy;
        }

        public async Task ConnectAsync(TransportBase transport, IConnectionChannel channel, IMainViewModel mainModel)
        {
            if (transport == null)
            {
                return;
            }
            // SetStrategy must have run before this point, because the call goes through
            // _strategy.
            await _strategy.ConnectAsync(transport, channel, mainModel);
        }
    }
}
