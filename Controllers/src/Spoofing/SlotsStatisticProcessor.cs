using System.Collections.Generic;
using System.Linq;
using DorvoTor;

namespace Controllers.Spoofing
{
    /// <summary>
    /// Slot statistics per satellite system from the "sj" messages SpoofProcessor hands over: the
    /// latest message of each slot counts; a slot SpoofProcessor reports as missed counts no more.
    /// </summary>
    public class SlotsStatisticProcessor : IGnssMessageProcessor
    {
        private readonly Dictionary<SatSystem, Dictionary<int, SignalFreq>> _slotSignals;
        private readonly Dictionary<UsiSlot, SysSlotStatistic> _slots = new Dictionary<UsiSlot, SysSlotStatistic>();

        public SlotsStatisticProcessor(Dictionary<SatSystem, Dictionary<int, SignalFreq>> slotSignals)
        {
            _slotSignals = slotSignals ?? SysSignal.DefaultSignals;
        }

        public SysSlotInfo[] SlotsStatistic { get; private set; } = new SysSlotInfo[0];

        public void ProcessMessage(TelnerenMessage message, IEnumerable<byte> slotsToremove)
        {
            var sj = message as SpoofSjMessage;
            if (sj == null)
                return;
            lock (_slots)
            {
                foreach (var slot in slotsToremove)
                    _slots.Remove(new UsiSlot { Usi = sj.Usi, Slot = slot });
                _slots[new UsiSlot { Usi = sj.Usi, Slot = sj.Slot }] = new SysSlotStatistic
                {
                    Usi = sj.Usi, Slot = sj.Slot, Spoofed = sj.Spoofed, NoiseMean = sj.NoiseMean,
                    NoiseDeviation = sj.NoiseDeviation, IsValid = true, Count = sj.Num
                };
                SlotsStatistic = _slots.Values.GroupBy(s => s.Usi).OrderBy(g => g.Key).Select(SysInfo).ToArray();
            }
        }

        /// <summary>
        /// Used counts the slots reported, Spoofed and Blocked those spoofed or jammed; each slot's
        /// Tracked is the number of satellites the message names.
        /// </summary>
        private SysSlotInfo SysInfo(IGrouping<byte, SysSlotStatistic> slots)
        {
            var sys = (SatSystem)slots.Key;
            var info = new SysSlotInfo(sys, _slotSignals.ContainsKey(sys) ? _slotSignals[sys] : new Dictionary<int, SignalFreq>())
            {
                Used = slots.Count(),
                Spoofed = slots.Count(s => s.IsSpoofed),
                Blocked = slots.Count(s => s.IsJammed)
            };
            foreach (var s in slots.Where(s => s.Slot < info.Slots.Length))
                info.Slots[s.Slot].Tracked = s.Count;
            return info;
        }
    }
}
