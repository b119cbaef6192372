using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using DorvoTor;

namespace Gnss
{
    /// <summary>
    /// Gathers the messages of one epoch, from receiver time RT ("~~") to epoch end ET ("::"),
    /// and publishes them as an EpochInfo (Epoch, with PropertyChanged). Only epoch message types
    /// are taken from the session, so spectra and other streams pass on to their own links.
    /// </summary>
    public class EpochStreamer : MessageStreamerBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected ActionBlock<IGnssMessage> ActionBlock;
        private Dictionary<string, byte[]> _messages;
        private ReceiverTimeMessage _start;
        private EpochInfo _epoch;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Passed to EpochInfo: also fill each satellite's lock-loop flags.
        /// </summary>
        public bool Flags { get; set; }

        public uint Count { get; private set; }

        public DateTime LastMessage { get; protected set; }

        public EpochInfo Epoch
        {
            get { return _epoch; }
            private set
            {
                _epoch = value;
                RaisePropertyChanged(nameof(Epoch));
            }
        }

        public override bool IsExpired => DateTime.UtcNow - LastMessage > ExpiredTimeSpan;

        protected override IDisposable LinkBlock(IGnssSession session)
        {
            LastMessage = new DateTime();
            ActionBlock = new ActionBlock<IGnssMessage>(x => ProcessMessage(x));
            return session.LinkEpochFilteredMessageBlock(ActionBlock, new DataflowLinkOptions { PropagateCompletion = true },
                x => x != null && EpochMessages.Contains(x.MessType));
        }

        /// <summary>
        /// The messages an epoch carries (those EpochInfo reads, the flags, RT and ET).
        /// </summary>
        public static readonly string[] EpochMessages =
        {
            "~~", "::", "RD", "SX", "SI", "NN", "EL", "AZ", "EC", "E1", "E2", "E3", "E5", "El", "DC", "TC", "SS",
            "SC", "S2", "PO", "PG", "VG", "SG", "DP", "TO", "DO", "DL", "mu", "su", "pu", "Ri", "Rm", "AN", "BL", "mr",
            "FC", "F1", "F2", "F3", "F5", "Fl"
        };

        protected virtual void ProcessMessage(IGnssMessage message)
        {
            LastMessage = DateTime.UtcNow;
            if (message.MessType == DorvoTor.Constants.EpochStart)
            {
                _start = GnssMsgDecoder.DecodeTelnerenMessage(message) as ReceiverTimeMessage;
                _messages = new Dictionary<string, byte[]>();
            }
            else if (_start != null && message.MessType == "::")
            {
                Epoch = new EpochInfo(_messages, _start, Flags) { Num = ++Count };
                _start = null;
            }
            else if (_start != null && message.Body != null)
            {
                _messages[message.MessType] = message.Body;
            }
        }

        public override async Task Complete()
        {
            if (ActionBlock != null)
            {
                ActionBlock.Complete();
                await ActionBlock.Completion;
            }
            Unlink();
        }
    }
}
