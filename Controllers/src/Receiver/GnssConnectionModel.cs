using System;
using System.Linq;
using System.Threading.Tasks;
using Communication;
using Communication.Transport;
using Gnss;
using Gnss.Greis;
using Gnss.Utils;
using LocalResources.Properties;
using NetInterfaces;
using Utilities;

namespace Controllers.Receiver
{
    /// <summary>
    /// One receiver link on its way to the receiver view model (the modem sibling is ModemModel):
    /// opens a GnssSession on the transport, detects the receiver, reads its id, model, vendor and
    /// serial, and reports the port states to the subscribed channel.
    /// </summary>
    public class GnssConnectionModel : IGnssConnectionModel, IObservable<PortState>, IDisposable
    {
        private readonly PortObservable _portMonitor = new PortObservable();
        private bool _disposed;

        public GnssConnectionModel(TransportBase transport)
        {
            Session = new GnssSession(transport);
        }

        /// <summary>
        /// The session the receiver view model takes over (IGnssViewModel.AddSession).
        /// </summary>
        public IGnssSession Session { get; }

        public UUID Uuid => Session.Uuid;
        public string Id => Session.Id;
        public string Model => Session.Model;
        public Vendor Vendor { get; private set; }
        public string Sn { get; private set; }
        public bool ClosedByUser => Session.ClosedByUser;
        public string ChannelInfo => Session.ChannelInfo;

        public Task[] StartAsync()
        {
            return Session.StartAsync();
        }

        /// <summary>
        /// Detects the receiver (the session's strategy: TCP login, serial rate scan or plain) and
        /// reads its main info. False, with the channel told the error, when nothing answers.
        /// </summary>
        public async Task<bool> OpenSession()
        {
            if (!await Session.DetectDevice())
            {
                _portMonitor.Update(PortState.GetErrorState(string.IsNullOrEmpty(Session.Error) ? Resources.ReceiverNotDetectedString : Session.Error));
                return false;
            }
            _portMonitor.Update(PortState.GetDetectingState(Resources.DetectingString, Session.PortBaudRate));
            var info = RcUtils.GetStaticInfo(await Session.GetReplyAsync(GreisParamUtilities.MainInfoPacket) ?? new IGreisReply[0]);
            if (!string.IsNullOrEmpty(info.ID)) Session.Id = info.ID;
            if (!string.IsNullOrEmpty(info.Model)) Session.Model = info.Model;
            Vendor = info.Vendor;
            Sn = info.Serial;
            // Only a TCP login names the terminal; on other connections the receiver is asked (after
            // the main info, whose first request takes a late bare reply to the detection's "%%").
            if (string.IsNullOrEmpty(Session.CurTerm))
            {
                var term = await Session.GetSingleReplyAsync(GreisParamUtilities.CurTermPacket);
                if (term?.Ok == true) Session.CurTerm = term.Reply.Trim();
            }
            if (string.IsNullOrEmpty(Id))
                _portMonitor.Update(PortState.GetErrorState(Resources.ReceiverNotDetectedString));
            return !string.IsNullOrEmpty(Id);
        }

        internal void CloseSession()
        {
            Session.Close();
        }

        public async Task CloseSessionAsync()
        {
            await Session.CloseSessionAsync();
        }

        public IDisposable Subscribe(IObserver<PortState> observer)
        {
            return _portMonitor.Subscribe(observer);
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            Session.Dispose();
        }
    }
}
