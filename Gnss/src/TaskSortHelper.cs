using System.Collections.Generic;

namespace Gnss
{
    /// <summary>
    /// Ranks task priorities by their place in a list: a later place is served first, and the
    /// first two places are the lowest (GnssTask.IsMinPriority), queued at the end without sorting.
    /// </summary>
    public class TaskSortHelper
    {
        private static readonly List<Pq> DefaultPriority =
            new List<Pq> { Pq.MesStream, Pq.ParamsSingle, Pq.ParamsList, Pq.Exclusively, Pq.None };

        private List<Pq> _priority = DefaultPriority;

        /// <summary>
        /// A priority missing from the list ranks as -1, below all listed ones.
        /// </summary>
        public int GetPriorityInd(Pq priority)
        {
            return _priority.IndexOf(priority);
        }

        /// <summary>
        /// Sorts the higher rank first.
        /// </summary>
        public int Compare(Pq first, Pq second)
        {
            return GetPriorityInd(second).CompareTo(GetPriorityInd(first));
        }

        public void SetPriority(List<Pq> priority)
        {
            _priority = priority ?? DefaultPriority;
        }

        /// <summary>
        /// During file transfer parameter lists and exclusive work go before streams (guess: the
        /// default order).
        /// </summary>
        public void SetFilePriority()
        {
            _priority = DefaultPriority;
        }

        /// <summary>
        /// While corrections are streamed, stream tasks go first (guess).
        /// </summary>
        public void SetCorrectionPriority()
        {
            _priority = new List<Pq> { Pq.None, Pq.ParamsList, Pq.ParamsSingle, Pq.Exclusively, Pq.MesStream };
        }
    }
}
