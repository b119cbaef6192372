/*
 * Opens modem sessions over a transport in two ways: for a channel, or as a direct call that
 * returns a view model. Both paths link a file-logging reply consumer and subscribe it to commands
 * before opening. ConnectAsync starts the model's tasks and opens a session. On success, a
 * continuation on the caller's synchronization context registers a view model and hands the
 * session to the channel. After all tasks end, it finishes the view model and records on the
 * channel whether a reconnect is awaited.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Communication;
using Communication.Transport;
using Controllers.Modem;
using LocalResources.Properties;
using Utilities;

namespace Controllers.Connections
{
    public class ModemConnectStrategy: ConnectStrategy
    {
        public override async Task ConnectAsync(TransportBase transport, IConnectionChannel channel, IMainViewModel mainModel)
        {
            ModemModel modemModel = null;
            ModemModel modemModelTmp = null;
            try
            {
                CommandObserverReplyConsumer consumer = new CommandReplyFileLogger();
                modemModelTmp = new ModemModel(transport);
                modemModelTmp.LinkReplyConsumer(consumer);
                var unsubscriber = modemModelTmp.SubscribeCommandObserver(consumer);
                ModemViewModel viewModel = null;
                var tasks = modemModelTmp.StartAsync().ToList();
                channel.State = PortState.GetDetectingState(Resources.DetectingString, 0);
                IDisposable portUnsubscriber = modemModelTmp.Subscribe(channel as IObserver<PortState>);
                tasks.Add(modemModelTmp.OpenSession().ContinueWith(antecedent =>
                {
                    if(portUnsubscriber != null)
                        portUnsubscriber.Dispose();
                    if (antecedent.Status == TaskStatus.RanToCompletion)
                    {
                        if (antecedent.Result)
                        {
                            modemModel = modemModelTmp;
                            viewModel = new ModemViewModel(modemModel);
                            mainModel.AddModemViewModel(viewModel);
                            channel.State = PortState.GetConnectedState(ConnectionProtocolType.Gprots, null);
                            channel.Session = modemModel;
                            // Cleared here, then set again from IsWaitingReconnect after Finish
                            // once the tasks end.
                            channel.IsModemRestorable = false;
                        }
                        else
                        {
                            modemModelTmp.CloseSession();
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext()));
                await Task.WhenAll(tasks);
                if (viewModel != null)
                {
                    viewModel.Finish();
                    channel.IsModemRestorable = viewModel.IsWaitingReconnect;
                }
                if (unsubscriber != null)
                    unsubscriber.Dispose();
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            finally
            {
                // A promoted model is not disposed here. Only a temporary model that never got a
                // session is disposed.
                if (modemModelTmp != null && modemModel == null)
                    modemModelTmp.Dispose();
            }
        }

        public async Task<IModemViewModel> ConnectDcAsync(TransportBase transport)
        {
            try
            {
                CommandObserverReplyConsumer consumer = new CommandReplyFileLogger();
                ModemModel modemModel = new ModemModel(transport);
                modemModel.LinkReplyConsumer(consumer);
                var unsubscriber = modemModel.SubscribeCommandObserver(consumer);

                // Unlike ConnectAsync, this starts no background tasks, and the command
                // subscription stays in place when the session opens. A failed open or an
                // exception yields null.
                if (await modemModel.TryOpenSession())
                    return new ModemViewModel(modemModel);

                if (unsubscriber != null)
                    unsubscriber.Dispose();
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }

            return null;
        }
    }
}
