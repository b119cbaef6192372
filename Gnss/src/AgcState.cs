/*
 * IsProblem is true when some Agcs value is 127 or more, or 10 or less; a null or all-zero array
 * gives false.
 */
using System.Linq;
namespace Gnss
{
    public struct AgcState
    {
        public int[] Agcs { get; set; }

        public bool IsProblem
        {
            get
            {
                return Agcs != null
                       && (!Agcs.All(a => a == 0)
                           && Agcs.Any(a => a >= 127 || a <= 10));
            }
        }
    }
}
