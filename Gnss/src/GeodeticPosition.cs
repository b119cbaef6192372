using Utilities;

namespace Gnss
{
    /// <summary>
    /// A receiver position in geodetic coordinates (IGnssViewModel.GdPosition).
    /// </summary>
    public class GeodeticPosition
    {
        public Geodetic Geo { get; set; }
    }
}
