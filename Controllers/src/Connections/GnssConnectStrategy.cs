/*
 * Connects a GNSS receiver over a transport, keeps its session while its tasks run, and then tears
 * it down. A temporary model starts its tasks and opens a session. A continuation on the caller's
 * synchronization context promotes that model only if the session opened with a non-empty Id, and
 * then updates the channel and the main view model. Once every task has ended, a TCP port moves to
 * the front of the saved list, the session is removed and the restore flags are set. Exceptions
 * are logged, and the temporary model is disposed in every case.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Communication;
using Communication.Transport;
using Controllers.Receiver;
using LocalResources.Properties;
using Utilities;

namespace Controllers.Connections
{
    public class GnssConnectStrategy: ConnectStrategy
    {
        public override async Task ConnectAsync(TransportBase transport, IConnectionChannel channel, IMainViewModel mainModel)
        {
            GnssConnectionModel gnssModel = null;
            GnssConnectionModel gnssModelTmp = null;
            try
            {
                
                gnssModelTmp = new GnssConnectionModel(transport);

                var tasks = gnssModelTmp.StartAsync().ToList();

                channel.State = PortState.GetDetectingState(Resources.Connecting, 0);
                // The channel receives port-state updates only until the open completes, because
                // the continuation disposes this subscription. A channel that isn't an
                // IObserver<PortState> is passed as null.
                IDisposable portUnsubscriber = gnssModelTmp.Subscribe(channel as IObserver<PortState>);
                // The continuation runs on the current synchronization context, so this method
                // must be called where one exists. A faulted or cancelled open skips both branches
                // and does not call CloseSession.
                tasks.Add(gnssModelTmp.OpenSession().ContinueWith(antecedent =>
                {
                    if (portUnsubscriber != null)
                        portUnsubscriber.Dispose();
                    if (antecedent.Status == TaskStatus.RanToCompletion)
                    {
                        if (antecedent.Result && !string.IsNullOrEmpty(gnssModelTmp.Id))
                        {
                            gnssModel = gnssModelTmp;

                            // A different receiver last seen on this channel has its pending
                            // connection stopped before the new one is registered.
                            if (channel.LastDevice != null && channel.LastDevice != gnssModel.Id)
                            {
                                mainModel.StopConnecting(channel.LastDevice);
                            }

                            mainModel.AddGnssViewModel(gnssModel);
                            channel.State = PortState.GetConnectedState(ConnectionProtocolType.Rintf, gnssModel.Model);
                            channel.Session = gnssModel;
                            channel.Port.GnssModel = gnssModel.Model;
                            channel.Port.GnssId = gnssModel.Id;
                        }
                        else
                        {
                            gnssModelTmp.CloseSession();
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext()));
                // Waits for the start tasks and the continuation. If any of them failed, WhenAll
                // rethrows the first failure into the catch below.
                await Task.WhenAll(tasks);
                if(gnssModel == null)
                    return;

                if (channel.Port is TcpPort && !channel.State.Error)
                {
                    var tcpPort = channel.Port as TcpPort;
                    tcpPort.Name = mainModel.GetCustomName(gnssModel.Uuid);

                    // Contains matches only the same instance, because TcpPort doesn't override
                    // Equals. Removing it and inserting at 0 keeps a single entry and puts the
                    // latest connection first before the list is saved.
                    if (mainModel.CommunicationViewModel.TcpPorts.Contains(tcpPort))
                    {
                        mainModel.CommunicationViewModel.TcpPorts.Remove(tcpPort);
                    }

                    mainModel.CommunicationViewModel.TcpPorts.Insert(0, tcpPort);
                    Config.Instance.LastTcpConnections = mainModel.CommunicationViewModel.TcpPorts.ToList();
                }

                await mainModel.RemoveGnssSession(gnssModel.Uuid, channel);
                channel.RestoreParams.Count = 0;
                channel.IsRestorable = !gnssModel.ClosedByUser;
                gnssModel.Dispose();
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            finally
            {
                if (gnssModelTmp != null)
                    gnssModelTmp.Dispose();
            }
        }
    }
}
