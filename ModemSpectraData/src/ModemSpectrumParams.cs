/*
 * Describes a modem's spectrum settings, such as frequency range, step, driver, id and model, and
 * derives its RadioType from the id.
 */
using System.Linq;
using SpectraInterfaces;
using Utilities;

namespace ModemSpectraData
{
    public enum RadioType
    {
        Fh,
        Uhf
    }
    public class ModemSpectrumParams : ISpectrumParams
    {
        public char Driver { get; set; }="c".ToCharArray()[0];
        public string Id { get; set; } = "unknown";
        public int MinFreq { get; set; }
        public int MaxFreq { get; set; }
        public int FreqStep { get; set; }
        public bool PreferUhf { get; set; }
        public RadioType Type 
        {
            get {
                // Id "111" is Fh unless PreferUhf is set. With PreferUhf set it falls through to
                // the list check and, not being in FhModem, becomes Uhf. Any other id is Fh only
                // if listed: for example "80" is Fh and "5" is Uhf.
                if(Id==Constants.UhfFhModem&&!PreferUhf) {
                    return RadioType.Fh;
                }
                return  Constants.FhModem.Contains(Id)?RadioType.Fh:RadioType.Uhf;
                }
        }
        public string Model { get; set; }
        public int LastNum { get; set; }
        public UUID ReceiverUuid;
    }
}
