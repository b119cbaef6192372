/*
 * Coordinates stored as strings for the Db attributes, alongside separate double fields that
 * nothing here keeps in step with them; Point uses longitude as X and latitude as Y.
 */
using System.Windows;
using Utilities;

namespace NetInterfaces
{
    [DbObject]
    public class GeoPoint
    {
        [Db] public string Lat { get; set; }
        [Db] public string Lon { get; set; }
        [Db] public string Alt { get; set; }

        public double LatDouble;
        public double LonDouble;

        public Point Point
        {
            get
            {
                return new Point(LonDouble, LatDouble);
            }
        }
    }
}
