/*
 * Holds a satellite system, an sv number and a freq value.
 */
using DorvoTor;

namespace Gnss
{
    public class AcmanacInfo
    {
        public SatSystem system { get; set; }
        public int sv { get; set; }
        public int freq { get; set; }
    }
}
