/*
 * Base for prioritized GNSS jobs. ApplyTask binds the task to a session, runs the subclass's
 * ApplyConcreteTask, then settles TaskCompletion: cancelled when nothing came back, true
 * otherwise, unless it was already finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utilities;
using static Utilities.Logger;

namespace Gnss
{
    public abstract class GnssTask<T> : IGnssTask, IComparable
    {
        public TaskCompletionSource<bool> TaskCompletion { get; } = new TaskCompletionSource<bool>();
        

        public TaskSortHelper SortHelper { get; set; } = new TaskSortHelper();
        
       
        public GnssTask(Pq priority)
        {
            Priority = priority;
        }

        public Pq Priority { get; private set; }
        public IGnssSession Session { get; protected set; }


        /// <summary>
        /// True when SortHelper maps this Priority to index 0 or 1; false without a SortHelper.
        /// </summary>
        public bool IsMinPriority => SortHelper != null && SortHelper.GetPriorityInd(Priority) < 2;
        

        /// <summary>
        /// Any object that is not an IGnssTask gives -1; otherwise the order comes from SortHelper
        /// comparing the two priorities.
        /// </summary>
        public int CompareTo(object obj)
        {
            var task = obj as IGnssTask;
            return task != null ? SortHelper.Compare(Priority, task.Priority) : -1;
        }


        /// <summary>
        /// Apply task to given session
        /// </summary>
        /// <param name="session">Session to apply this task</param>
        public virtual async Task<IGnssTask> ApplyTask(IGnssSession session)
        {
            Session = session;
            var items = await ApplyConcreteTask();

            try
            {
                // Skipped when the completion was already settled elsewhere, so an earlier outcome
                // is kept. An error while settling it is logged and the task is still returned.
                if (!TaskCompletion.Task.IsCanceled && !TaskCompletion.Task.IsCompleted)
                {
                    if (items == null || items.Count() == 0)
                    {
                        TaskCompletion.TrySetCanceled();
                    }
                    else
                        TaskCompletion.SetResult(true);

                }
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }

            return this;
        }

        public abstract Task<IEnumerable<T>> ApplyConcreteTask();



    }
}
