namespace Gnss
{
    /// <summary>
    /// Reference (base) position the rover got (/par/rover/base/pos/got/...): Xyz in metres,
    /// Geo as printed (latitude, longitude, height).
    /// </summary>
    public class RefGot
    {
        public bool Valid { get; set; }
        public double[] Xyz { get; set; } = new double[0];
        public string[] Geo { get; set; } = new string[0];
        public int StationId { get; set; }
    }
}
