/*
 * Compares a measured signal-to-noise value with a reference norm that depends on satellite
 * elevation, satellite system and signal code. GetSnLoss picks one of four elevation-to-norm
 * tables. GetSnNormValue returns the table entry when the elevation matches a key exactly.
 * Otherwise InterpolatedValue interpolates linearly between the nearest lower and upper keys and
 * clamps to the edge entries outside the table's range.
 */
using DorvoTor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SpectraControls
{
    public static class SpectrumUtilities
    {
        /// <summary>
        /// Keys run from 5 to 70 in steps of 5. The GLONASS tables below stop at 65, so any higher
        /// elevation clamps to their 65 entry.
        /// </summary>
        public static Dictionary<double, double> GpsCaSnElNorm = new Dictionary<double, double>
        {
            {5, 43},
            {10, 44},
            {15, 45},
            {20, 46},
            {25, 48},
            {30, 49},
            {35, 49},
            {40, 50},
            {45, 51},
            {50, 51},
            {55, 52},
            {60, 52},
            {65, 53},
            {70, 53}
        };

        public static Dictionary<double, double> GpsPSnElNorm = new Dictionary<double, double>
        {
            {5, 26},
            {10, 28},
            {15, 29},
            {20, 31},
            {25, 34},
            {30, 36},
            {35, 40},
            {40, 41},
            {45, 42},
            {50, 43},
            {55, 44},
            {60, 45},
            {65, 46},
            {70, 46}
        };

        public static Dictionary<double, double> GloCaSnElNorm = new Dictionary<double, double>
        {
            {5, 43},
            {10, 44},
            {15, 45},
            {20, 46},
            {25, 48},
            {30, 49},
            {35, 49},
            {40, 50},
            {45, 51},
            {50, 51},
            {55, 52},
            {60, 52},
            {65, 53}
        };

        public static Dictionary<double, double> GloPSnElNorm = new Dictionary<double, double>
        {
            {5, 40},
            {10, 41},
            {15, 42},
            {20, 43},
            {25, 45},
            {30, 46},
            {35, 46},
            {40, 47},
            {45, 48},
            {50, 48},
            {55, 49},
            {60, 49},
            {65, 50}
        };

        /// <summary>
        /// A system and code pair outside the four handled cases leaves the norm at 0, so sn comes
        /// back unchanged. Example: GPS ca at elevation 12 gives a norm of 44.4, so sn 40 returns
        /// -4.4.
        /// </summary>
        public static double GetSnLoss(double el, double sn, SatSystem sys, SignalCode code)
        {
            double snNorm = 0;

            if (sys == SatSystem.GPS && code == SignalCode.ca)
            {
                snNorm = GetSnNormValue(el, GpsCaSnElNorm);
            }
            else if(sys == SatSystem.GPS && code == SignalCode.p)
            {
                snNorm = GetSnNormValue(el, GpsPSnElNorm);
            }
            else if (sys == SatSystem.GLO && code == SignalCode.ca)
            {
                snNorm = GetSnNormValue(el, GloCaSnElNorm);
            }
            else if (sys == SatSystem.GLO && code == SignalCode.p)
            {
                snNorm = GetSnNormValue(el, GloPSnElNorm);
            }

            return sn - snNorm;

        }

        private static double GetSnNormValue(double el, Dictionary<double, double> snElNorm)
        {
            double snNorm = 0;
            // The keys are doubles, so only an exactly equal elevation avoids interpolation.
            if (snElNorm.TryGetValue(el, out snNorm))
            {
                return snNorm;
            }
            else
            {
                return InterpolatedValue(el, snElNorm);
            }
        }

        public static double InterpolatedValue(double el, Dictionary<double, double> snElNorm)
        {
            // The table's smallest and largest keys are the fallback bounds when el lies outside
            // the table; an empty table makes Min throw.
            double elmin = snElNorm.Keys.Min();

            List<double> lowerel = snElNorm.Keys.Where(n => n <= el).ToList();
            if (lowerel.Count() > 0)
            {
                elmin = lowerel.Max(n => n);
            }

            double elmax = snElNorm.Keys.Max();
            List<double> largerel = snElNorm.Keys.Where(n => n >= el).ToList();
            if (largerel.Count() > 0)
            {
                elmax = largerel.Min(n => n);
            }

            double result;
            // The bounds are equal when el matches a key or lies outside the key range, so the
            // edge value is returned without extrapolating. Example: el 2 sets both bounds to 5.
            if (Math.Abs(elmin - elmax) < Double.Epsilon)
            {
                result = snElNorm[elmin];
            }
            else
            {
                // Example: GPS P at elevation 37 has bounds 35 (40) and 40 (41), giving 40 + 2/5 ×
                // 1 = 40.4.
                result = snElNorm[elmin] +
                   (el - elmin) / (elmax - elmin) *
                   (snElNorm[elmax] - snElNorm[elmin]);
            }
            return result;
        }
    }

}
