/*
 * Describes one satellite signal by system, code, Sn and El. GetSnLoss stores the utility's result
 * as a positive SnLoss only when that result is negative, e.g. -3.5 gives 3.5; otherwise SnLoss
 * keeps its previous value.
 */
using DorvoTor;

namespace SpectraControls {
    public class SignalInfo {
        public SatSystem Sys { get; set; }
        public SignalCode Code { get; set; }
        public byte Sn { get; set; }
        public sbyte El { get; set; }
        public double SnLoss { get; set; }
        public SignalInfo(byte sn , sbyte el, SatSystem sys, SignalCode code) {
            Sys = sys;
            Sn = sn;
            El = el;
            Code = code; 
        }

        public void GetSnLoss() {
            var loss = SpectrumUtilities.GetSnLoss(El, Sn, Sys, Code);
            if (loss < 0) {
               SnLoss = -loss;
            }
        }
    }
}
