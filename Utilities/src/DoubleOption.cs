/*
 * Pairs a numeric Value with an Option; Description and Checked read and write through whichever
 * Option is currently assigned, so replacing Option changes them.
 */
namespace Utilities
{
    public class DoubleOption
    {
        public double Value { get; set; }

        public string Description
        {
            get { return Option.Description; }
            set { Option.Description = value; }
        }

        public bool Checked
        {
            get { return Option.Checked; }
            set { Option.Checked = value; }
        }

        public Option Option { get; set; } = new Option();
    }
}
