/*
 * Describes one base station with its enabled correction sets and their rates, and formats its
 * distance and its correction list for display.
 */
using System.Linq;
using Utilities;
using Gnss.Messages;
using NetInterfaces;

namespace Gnss
{
    public class BaseStationInfo 
    {
        private UUID _uuid;
        private bool _enabled;
        private string _name;
        private SetType[] _enabledBaseCorrections;
        private BaseCorrectionSetFreq[] _enabledBaseCorrectionsFreq;
        private string _position;
        private int _distance;

        public UUID Uuid { get { return _uuid; } set { _uuid = value; } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public SetType[] EnabledBaseCorrections { get { return _enabledBaseCorrections; } set { _enabledBaseCorrections = value; } }
        public BaseCorrectionSetFreq[] EnabledBaseCorrectionsFreq { get { return _enabledBaseCorrectionsFreq; } set { _enabledBaseCorrectionsFreq = value; } }
        public string Position { get { return _position; } set { _position = value; } }
        public int Distance { get { return _distance; } set { _distance = value; } }

        /// <summary>
        /// Values up to 999 show in metres; larger values are divided by 1000 and rounded to at
        /// least two digits, e.g. 12345 gives "12 km" and 1000 gives "01 km".
        /// </summary>
        public string DistanceString
        {
            get
            {
                return Distance <= 999 ? $"{Distance} m" : $"{Distance / 1000d:00} km";   
            }
        }

        public string EnabledBaseCorrectionsString
        {
            get
            {
                var sstr = "";
                var first = true;
                // When no rates are set, this getter fills EnabledBaseCorrectionsFreq from
                // EnabledBaseCorrections at 1 Hz each and keeps the result, so reading it changes
                // the object; EnabledBaseCorrections must then be non-null.
                if (EnabledBaseCorrectionsFreq == null)
                {
                    EnabledBaseCorrectionsFreq = EnabledBaseCorrections.Select(correction => new BaseCorrectionSetFreq { CorrectionSet = correction, Freq = 1 }).ToArray();
                }
                foreach (var pair in EnabledBaseCorrectionsFreq)
                {
                    // Entries are joined with ", " using each set's OutMsgSet name, e.g. two sets
                    // give "A (1Hz), B (5Hz)"; an empty array gives an empty string.
                    sstr += (first? "": ", ") + new OutMsgSet(pair.CorrectionSet).Name + " (" + pair.Freq + "Hz)";
                    first = false;
                }
                return sstr;
            }
        }
    }
}
