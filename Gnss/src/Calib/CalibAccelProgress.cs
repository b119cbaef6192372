/*
 * Holds the orientation the receiver reports plus per-edge progress; both getters return 0 for an
 * index at or beyond the Progress length, e.g. Orient 6 with six entries.
 */
namespace Gnss.Calib
{
    public class CalibAccelProgress : CalibDeviceProgress
    {
        public int Orient { get; set; }

        public int[] Progress { get; set; }

        public float OrientProgress
        {
            get { return Orient >= Progress.Length ? 0 : Progress[Orient]; }
        }

        public float CurrentProgress(int edge)
        {
            return edge >= Progress.Length ? 0 : Progress[edge];
        }
    }
}
