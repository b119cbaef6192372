/*
 * A unit of work for a session, with a Pq priority, a completion source and ApplyTask, which
 * returns the task.
 */
using System.Threading.Tasks;
using DorvoTor;

namespace Gnss
  {
  public interface IGnssTask
    {
    Pq Priority { get; }
    IGnssSession Session { get; }
    Task<IGnssTask> ApplyTask(IGnssSession session);
    TaskCompletionSource<bool> TaskCompletion { get; }
    TaskSortHelper SortHelper { get; set; }
    bool IsMinPriority { get; }
    }
  }
