using System;
using System.Threading.Tasks;
using Communication;
using Communication.Transport;
using Controllers.Terminal;
using Utilities;

namespace Controllers.Connections
{
    public class TerminalConnectStrategy: ConnectStrategy
    {
        public override async Task ConnectAsync(TransportBase transport, IConnectionChannel channel, IMainViewModel mainModel)
        {
            try
            {
                // The channel is marked connected before the session starts, because a terminal
                // session needs no detection.
                channel.State = PortState.GetConnectedState(ConnectionProtocolType.Terminal, null);
                TerminalSession session = new TerminalSession(transport);
                TerminalViewModel terminalModel = new TerminalViewModel(session);
                mainModel.AddTerminalViewModel(terminalModel);
                channel.Session = session;
                // The wait ends when any of the session's tasks finishes. After that, the view
                // model is finished, and a task that failed puts the channel in the error state.
                var finished = await Task.WhenAny(session.StartAsync());
                terminalModel.Finish();
                await finished;
            }
            catch (Exception e)
            {
                channel.State = PortState.GetErrorState(e.Message);
                Logger.TraceError(e);
            }
        }

    }
}
