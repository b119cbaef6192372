/*
 * Pairs a correction set with an output rate in Hz, with value equality on both fields so equal
 * pairs match in sets and dictionaries.
 */
using System.Globalization;
using NetInterfaces;
namespace Gnss
{
    // ReSharper disable once InconsistentNaming
    public class BaseCorrectionSetFreq
    {
        private SetType _correctionSet;
        private int _freq;

        public SetType CorrectionSet { get { return _correctionSet; } set { _correctionSet = value; } }
        public int Freq { get { return _freq; } set { _freq = value; } }

        /// <summary>
        /// Invariant culture keeps the number format fixed, e.g. Freq 5 ends the text with "(5
        /// Hz)".
        /// </summary>
        public override string ToString() 
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1} Hz)", CorrectionSet, Freq);
        }
        public override bool Equals(object obj)
        {
            var o = obj as BaseCorrectionSetFreq;
            return o != null && CorrectionSet == o.CorrectionSet && Freq == o.Freq;
        }

        /// <summary>
        /// Combines the same two fields that Equals compares; unchecked lets the multiply wrap
        /// instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (CorrectionSet.GetHashCode() * 397) ^ Freq;
            }
        }
    }
}
