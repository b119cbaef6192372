/*
 * Holds one antenna record as three Db-marked properties; ToString returns only Id, so lists and
 * pickers show the identifier.
 */
namespace Utilities
{
    public class Antenna
    {
        public Antenna()
        {
        }

        [Db]
        public string Id { get; set; }

        [Db]
        public double Radius { get; set; }

        [Db]
        public double MeasurePointHeight { get; set; }


        public override string ToString()
        {
            return Id;
        }
    }
}
