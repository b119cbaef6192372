/*
 * A settings control for numeric values, with Min/Max bounds, a Divisors list and an integer view
 * of Value. It builds modem commands from its name and value, and its print command is simply
 * ReadPath.
 */
using System.Collections.Generic;

namespace ParametersBuilder
{
    public class ValidControlBase: ControlBase
    {
        public string ReadPath { get; set; }

        private int _min;
        public int Min
        {
            get => _min;
            set { if (_min == value) return; _min = value; RaisePropertyChanged(nameof(Min)); }
        }

        private int _max;
        public int Max
        {
            get => _max;
            set { if (_max == value) return; _max = value; RaisePropertyChanged(nameof(Max)); }
        }

        /// <summary>
        /// Value as a number for numeric editors; text that is not a number reads as 0.
        /// </summary>
        public int IntValue
        {
            get { int.TryParse(Value, out var v); return v; }
            // Assigning IntValue goes through Value and then raises IntValue, so both kinds of
            // bindings refresh.
            set { Value = value.ToString(); RaisePropertyChanged(nameof(IntValue)); }
        }

        private IList<int> _divisors = new[] { 1 };
        public IList<int> Divisors
        {
            get => _divisors;
            set { _divisors = value; RaisePropertyChanged("Divisor"); }
        }

        public override List<string> GetModemSendCommand()
        {
            // Only the name "MAP FTX" gets a space before the value; every other name is joined
            // directly to it.
            if (Name == "MAP FTX")
            {
                return new List<string> { Name + " " + Value };
            }
            else
            {
                return new List<string> { Name + Value };
            }
            
        }

        public override string GetModemPrintCommand()
        {
            return ReadPath;
        }

        public void RefreshValue()
        {
            // Re-raising IntValue makes numeric bindings reread Value after it has changed
            // elsewhere.
            RaisePropertyChanged(nameof(IntValue));
        }
    }
}
