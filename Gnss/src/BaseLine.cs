/*
 * Holds baseline X, Y and Z components and a raw Sol byte that Solution casts to SolutionType.
 */
using NetInterfaces;

namespace Gnss
{
    public class BaseLine
    {
        public byte Sol { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public SolutionType Solution { 
            get
            {
                return (SolutionType) Sol;
            }
        }
    }
}
