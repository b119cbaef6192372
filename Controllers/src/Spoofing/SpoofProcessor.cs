/*
 * Receives the receiver's "sj" spoofing messages and keeps the latest decoded message for each
 * system and slot. LinkToSession resets the stored messages and per-system slot history, links an
 * action block that passes each "sj" message to ProcessMessage, and starts the wait for the first
 * message. For each message, ProcessSjMessage works out which slots were skipped since the
 * previous message for that system, removes their stale entries, and passes the message and the
 * skipped slots to MessageProcessor. IsExpired compares message timing with a 10-second window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Gnss;
using DorvoTor;

namespace Controllers.Spoofing
{
    public class SpoofProcessor : NonEpochStreamer
    {
        private bool _isProcessing;
        private bool _isWaiting;
        private DateTime _started;
        private DateTime _lastMessage;
        private string _error;

        /// <summary>
        /// Holds the slot of the last message seen for each system, used to detect skipped slots.
        /// </summary>
        private readonly Dictionary<byte, byte> _previousSj = new Dictionary<byte, byte>();

        public bool IsProcessing
        {
            get => _isProcessing;
            set
            {
                _isProcessing = value;
                this.RaisePropertyChanged("IsProcessing");
            }
        }

        public bool IsWaiting
        {
            get => _isWaiting;
            set
            {
                _isWaiting = value;
                this.RaisePropertyChanged("IsWaiting");
            }
        }

        public override DateTime LastMessage
        {
            get => _lastMessage;
            protected set
            {
                _lastMessage = value;
                this.RaisePropertyChanged("LastMessage");
            }
        }

        public string Error
        {
            get => _error;
            set
            {
                _error = value;
                this.RaisePropertyChanged("Error");
            }
        }

        /// <summary>
        /// Holds at most one message per system and slot. A newer message replaces the older one.
        /// </summary>
        public List<SpoofSjMessage> Decoded { get; } =
            new List<SpoofSjMessage>();

        /// <summary>
        /// Must be set before messages arrive, because ProcessSjMessage calls it on every message.
        /// </summary>
        public IGnssMessageProcessor MessageProcessor { get; set; }

        protected override TimeSpan ExpiredTimeSpan { get; } = TimeSpan.FromSeconds(10);

        protected override IDisposable LinkBlock(IGnssSession session)
        {
            LastMessage = new DateTime();

            ActionBlock = new ActionBlock<IGnssMessage>(x =>
            {
                ProcessMessage(x);
            });
            return
                session.LinkNonEpochFilteredMessageBlock(ActionBlock,
                        new DataflowLinkOptions
                        {
                            PropagateCompletion = true
                        },
                        x => x != null && x.MessType != null && x.MessType == "sj");
        }

        public void AddDecodedMessage(SpoofSjMessage sJ)
        {
            var slot = Decoded.FirstOrDefault(m1 => m1.Usi == sJ.Usi && m1.Slot == sJ.Slot);
            if (slot != null)
            {
                Decoded.Remove(slot);
            }
            Decoded.Add(sJ);
        }

        public IEnumerable<byte> GetMissedSlots(byte usi, byte curSlot, byte waitSlot)
        {
            var toDel = new List<byte>();
            // Walks forward from waitSlot to curSlot, wrapping after slot 5 to 0. For example,
            // with waitSlot 6 and curSlot 1, slot 6 wraps to 0, slot 0 is checked, and the walk
            // stops at 1. Only slots that hold a stored message are returned.
            while (waitSlot != curSlot)
            {
                if (waitSlot > 5)
                {
                    waitSlot = 0;
                }
                if (waitSlot == curSlot) break;
                var slot0 = Decoded.FirstOrDefault(m1 => m1.Usi == usi && m1.Slot == waitSlot);
                if (slot0 != null)
                {
                    toDel.Add(slot0.Slot);
                }
                waitSlot++;
            }
            return toDel;
        }

        public void ClearMissedMessages(byte usi, IEnumerable<byte> slotsToDel)
        {
            foreach (var m1 in 
                Decoded.Where(m1 => m1.Usi == usi && slotsToDel.Contains(m1.Slot)).ToList())
            {
                Decoded.Remove(m1);
            }
        }

        public SpoofSjMessage GetDecoded(byte usi, byte slot)
        {
            return Decoded.FirstOrDefault(d => d.Usi == usi && d.Slot == slot);
        }

        #region Overrides of NonEpochStreamer

        protected override void ProcessMessage(IGnssMessage message)
        {
            // Base processing runs first, and the "sj" branch then handles LastSpoofMessage and
            // marks the wait as over.
            base.ProcessMessage(message);
            if (message.MessType == "sj")
            {
                IsWaiting = false;
                LastMessage = DateTime.Now;
                ProcessSjMessage(LastSpoofMessage);
            }
        }

        private void ProcessSjMessage(SpoofSjMessage message)
        {
            // For the first message of a system, the previous slot is taken as the current one, so
            // the walk covers every other slot.
            var prev = _previousSj.ContainsKey(message.Usi) ? (byte)_previousSj[message.Usi] : message.Slot;
            var waiting = (byte) (prev + 1);
            var missedSlots = GetMissedSlots(message.Usi, message.Slot, waiting).ToList();

            AddDecodedMessage(message);
            if (_previousSj.ContainsKey(message.Usi))
            {
                // Stale entries are removed only once a previous slot is known, but the skipped
                // slots are still passed to MessageProcessor.
                ClearMissedMessages(message.Usi, missedSlots);
            }
            MessageProcessor.ProcessMessage(message, missedSlots);
            _previousSj[message.Usi] = message.Slot;
        }

        /// <summary>
        /// Left empty because LastMessage is set in ProcessMessage.
        /// </summary>
        protected override void SetLastTime()
        {
        }

        public override async Task LinkToSession(IGnssSession session)
        {
            Decoded.Clear();
            LastMessage = new DateTime();
            _previousSj.Clear();

            await base.LinkToSession(session);
            IsProcessing = IsLinked;
            // Starts the wait that IsExpired measures from _started.
            IsWaiting = true;
            _started = DateTime.Now;
        }

        public override async Task Complete()
        {
            await CompleteAction();
            Unlink();
            IsProcessing = false;
            IsWaiting = false;
        }

        public async Task Stop()
        {
            // Calls the base Complete directly and skips this class's own unlinking and flag
            // reset.
            await base.Complete();
        }

        /// <summary>
        /// Expired when no message arrives within ExpiredTimeSpan (10 s) of linking while still
        /// waiting. Also expired when, while linked and no longer waiting, the last message is
        /// older than that.
        /// </summary>
        public override bool IsExpired
        {
            get
            {
                if (IsWaiting && (DateTime.Now - _started) > ExpiredTimeSpan)
                    return true;
                if (!IsWaiting && IsLinked && (DateTime.Now - LastMessage) > ExpiredTimeSpan)
                    return true;
                return false;
            }
        }

        #endregion
    }

    public struct SysSlotStatistic
    {
        public byte Usi { get; set; }
        public byte Slot { get; set; }
        public short Spoofed { get; set; }
        public short NoiseMean { get; set; }
        public short NoiseDeviation { get; set; }
        public bool IsValid { get; set; }

        /// <summary>
        /// Values above 1 count as spoofed, and a noise mean or deviation of 100 or more counts as
        /// jammed.
        /// </summary>
        public bool IsSpoofed => Spoofed > 1;
        public bool IsJammed => IsNoised || IsNoisedDeviation;
        public bool IsNoised => NoiseMean >= 100;
        public bool IsNoisedDeviation => NoiseDeviation >= 100;

        public int Count { get; set; }
        /// <summary>
        /// Usi is read as a spoofing satellite system, and the default signal for that system and
        /// slot is looked up.
        /// </summary>
        public Signal Signal => SysSignal.GetDefaultSlotSignal((SatSystemSpoofEnum)Usi, Slot);
        public SatSystemSpoofEnum SatSys => (SatSystemSpoofEnum) Usi;
    }

    public struct UsiSlot
    {
        public byte Usi { get; set; }
        public byte Slot { get; set; }
    }
}
