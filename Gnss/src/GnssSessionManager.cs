/*
 * Pairs idle GNSS sessions with pending tasks. Free sessions wait in SessionQueue and tasks wait
 * in TaskQueue. AssignTask takes one of each and runs the pair through ApplyTask, which keeps the
 * running task in CurrentTasks. When the task ends, its session is closed if the task was
 * canceled. It is re-added (which tries another pairing) if the task neither faulted nor was taken
 * away meanwhile. Ordered inserts rebuild a queue with a sort, and task order follows the shared
 * TaskSortHelper. Observers get a fresh SessionInfo snapshot after adds, removals and task
 * completions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Communication;
using Utilities;

namespace Gnss
{
    /// <summary>
    /// 현재 사용 가능한 장치를 큐에 넣고, 작업 큐에 쌓인 순서대로 장치를 할당하여 작업을 수행하면서 남은 장치 개수를 보관함.
    /// </summary>
    internal class GnssSessionManager : IGnssSessionManager, IObservable<SessionInfo[]>, IDisposable
    {
        #region Properties

        /// <summary>
        /// AddSession and RemoveSessionAsync replace this queue with a new instance, so a caller
        /// holding the old reference will not see later changes.
        /// </summary>
        public ConcurrentQueue<IGnssSession> SessionQueue { get; set; } = new ConcurrentQueue<IGnssSession>();
        public ConcurrentQueue<IGnssTask> TaskQueue { get; set; } = new ConcurrentQueue<IGnssTask>();
        /// <summary>
        /// Items are dropped by rebuilding the bag from Except, because ConcurrentBag cannot remove
        /// a given item.
        /// </summary>
        private ConcurrentBag<IGnssTask> CurrentTasks { get; set; } = new ConcurrentBag<IGnssTask>();

        public SessionInfo[] SessionInfo
        {
            get
            {
                // 현재 대기중인 세션과 작업중인 세션을 정보를 넘겨준다.
                var infoList = SessionQueue.Select(s => new SessionInfo(s.Uuid, s.ChannelInfo, s.CurTerm, s.RealSerialBaudRate, Pq.None)).ToList();
                // Busy sessions are reported with the priority of the task they are running.
                var busyList = CurrentTasks.Select(t => new SessionInfo(t.Session.Uuid, t.Session.ChannelInfo, t.Session.CurTerm, t.Session.RealSerialBaudRate, t.Priority)).ToList();
                infoList.AddRange(busyList);
                return infoList.ToArray();
            }
        }

        /// <summary>
        /// Counts idle plus busy sessions. It returns 0 only when SessionQueue is null.
        /// </summary>
        public int SessionCount => (SessionQueue != null) ? SessionQueue.Count + CurrentTasks.Count : 0;

        public IGnssSession NextSession
        {
            get
            {
                IGnssSession nextSession;
                // The head of the idle queue is preferred. If no session is idle, the session of
                // some running task is returned, and bag peek order is not defined.
                if (SessionQueue != null && SessionQueue.TryPeek(out nextSession))
                {
                    return nextSession;
                }
                IGnssTask currentTask;
                if (CurrentTasks != null && CurrentTasks.TryPeek(out currentTask))
                {
                    return currentTask.Session;
                }
                return null;
            }
        }

        public int FreeSessionCount => (SessionQueue != null) ? SessionQueue.Count : 0;
        public int BusySessionCount => CurrentTasks.Count;

        #endregion

        private readonly Observable<SessionInfo[]> _sessionMonitor = new Observable<SessionInfo[]>();
        private IDisposable _sessionSubscriber;

        private readonly TaskSortHelper _sortHelper = new TaskSortHelper();
        private readonly object _taskQueueLock = new object();

        #region Methods

        public IGnssSession GetSessionByUuid(UUID uuid)
        {
            // Idle sessions are searched first on a snapshot, then the sessions owned by running
            // tasks.
            var session = SessionQueue.ToList().FirstOrDefault(s => s.Uuid == uuid);
            if (session == null)
            {
                var task = CurrentTasks.ToList().FirstOrDefault(s => s.Session.Uuid == uuid);
                if (task != null)
                {
                    session = task.Session;
                }
            }
            return session;
        }

        public async Task<IGnssSession> LockSessionAsync(UUID uuid, GnssSessionMode mode)
        {
            // Locking means taking the session out of the manager and stamping the mode on it. The
            // result is null when the uuid is unknown.
            var session = await RemoveSessionAsync(uuid);
            if (session != null)
            {
                session.Mode = mode;
            }

            return session;
        }

        public async Task<IGnssSession> LockSessionAsync(GnssSessionMode mode)
        {
            var nextSession = NextSession;
            // If no session is idle, this picks a busy one, whose running task is then ended with
            // a false result by RemoveSessionAsync.
            return (nextSession != null) ? await LockSessionAsync(nextSession.Uuid, mode) : null;
        }

        public async Task AddSession(IGnssSession session)
        {
            // A session with its own waiting tasks runs the next one directly and is not queued as
            // free.
            if (session.IsWaitingTask)
            {
                await ApplyTask(session, session.WaitingTasks.Dequeue());
                return;
            }

            if (SessionQueue.IsEmpty)
            {
                SessionQueue.Enqueue(session);
            }
            else
            {
                // A non-empty queue is rebuilt in sorted order, so the sessions must be comparable
                // by the default comparer.
                SessionQueue = AddQueueItem(session, SessionQueue.ToArray());
            }

            _sessionMonitor.Notify(SessionInfo);
            // The new free session is immediately offered to the head of the task queue.
            await AssignTask();
        }

        public async Task AddWaitingTask(IGnssSession session)
        {
            // Only a session that is idle right now is handled.
            if (!SessionQueue.Contains(session))
            {
                return;
            }

            var dumpList = new List<IGnssSession>();
            // Example: queue [A,B,C] with target B. A goes into dumpList, and B is re-added
            // through AddSession, so its waiting task can start. C stays queued, and A is then
            // re-added in sorted order.
            while (!SessionQueue.IsEmpty && SessionQueue.TryDequeue(out var item))
            {
                if (item == session)
                {
                    await AddSession(item);
                    break;
                }
                dumpList.Add(item);
            }

            foreach (var s in dumpList)
            {
                await AddSession(s);
            }
        }

        public async Task AddTask(IGnssTask task)
        {
            task.SortHelper = _sortHelper;
            lock (_taskQueueLock)
            {
                // Appending is enough when nothing can be overtaken or the task already has the
                // lowest priority.
                if (TaskQueue.IsEmpty || task.IsMinPriority)
                {
                    // Queue가 비어있거나 작업의 우선순위가 가장 낮으면 큐의 마지막위치에 추가
                    TaskQueue.Enqueue(task);
                }
                else
                {
                    // Queue가 비어있지 않고, 추가되는 작업의 우선순위가 가장 낮지 않을 때.
                    var taskList = TaskQueue.ToArray();
                    // Example: queued priorities 1,2 and a new task with 3: 1<3 holds, so the
                    // queue is re-sorted. With a new task of 0, no queued value is below it, so it
                    // is appended.
                    if (taskList.Any(t => (int)t.Priority < (int)task.Priority))
                    {
                        // 우선순위 세션을 적용한 대기목록에 기존 목록을 복사하고 추가된 아이템을 삽입
                        TaskQueue = AddQueueItem(task, taskList);
                    }
                    else
                    {
                        TaskQueue.Enqueue(task);
                    }
                }
            }

            // Assignment runs after the lock is released, because await is not allowed inside a
            // lock.
            await AssignTask();
        }

        /// <summary>
        /// Merges the item into a copy of the items and sorts them with List.Sort's default
        /// comparer. A null item is skipped. If an exception is thrown, it is logged and an empty
        /// queue is returned.
        /// </summary>
        public ConcurrentQueue<T> AddQueueItem<T>(T item, T[] items)
        {
            var infoList = new List<T>();
            try
            {
                if (items != null)
                {
                    infoList.AddRange(items);
                }

                if (item != null)
                {
                    infoList.Add(item);
                }

                infoList.Sort();

                return new ConcurrentQueue<T>(infoList);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                return new ConcurrentQueue<T>();
            }
        }

        private async Task AssignTask()
        {
            if (SessionQueue.IsEmpty || TaskQueue.IsEmpty)
            {
                return;
            }

            IGnssSession freeSession;
            IGnssTask taskItem = null;
            bool assigned;
            lock (_taskQueueLock)
            {
                // && short-circuits, so a task is dequeued only after a session has been dequeued
                // under the same lock.
                assigned = SessionQueue.TryDequeue(out freeSession) && TaskQueue.TryDequeue(out taskItem);
            }
            if (assigned)
            {
                await ApplyTask(freeSession, taskItem);
            }
        }

        private async Task ApplyTask(IGnssSession freeSession, IGnssTask task)
        {
            if (freeSession == null)
            {
                throw new ArgumentNullException(nameof(freeSession));
            }
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }
            // The task is registered as busy before awaiting, so SessionInfo and the uuid lookups
            // can see it while it runs.
            CurrentTasks.Add(task);

            var removedTask = await task.ApplyTask(freeSession);

            _sessionMonitor.Notify(SessionInfo);

            // If RemoveSessionAsync already took this task out while it ran, the session now
            // belongs to whoever locked it and must not be requeued.
            var wasLocked = !CurrentTasks.Contains(removedTask);

            CurrentTasks = new ConcurrentBag<IGnssTask>(CurrentTasks.Except(new[] { removedTask }));

            // A canceled task closes its session. A faulted task leaves it neither closed nor
            // requeued.
            if (removedTask.TaskCompletion.Task.IsCanceled)
            {
                // 실행 취소된 작업의 세션은 재사용 되지 않음.
                freeSession.Close();
            }
            else if (!removedTask.TaskCompletion.Task.IsFaulted && !wasLocked)
            {
                // 실행 취소되거나 에러가 발생한 작업이 아닌경우 작업 완료 후 세션을 재사용
                await AddSession(freeSession);
            }
        }

        /// <summary>
        /// 세션에 주어진 uuid 와 일치하는 uuid가 있는경우 해당 세션을 반환함.
        /// </summary>
        public async Task<IGnssSession> RemoveSessionAsync(UUID uuid)
        {
            // Works on a snapshot of idle sessions. A matched serial session stops pinging before
            // it is handed out.
            var itemList = SessionQueue.ToList();
            var sessionToRemoved = itemList.FirstOrDefault(s => s.Uuid == uuid);
            IGnssTask taskToRemoved = null;

            if (sessionToRemoved != null)
            {
                itemList.Remove(sessionToRemoved);
                if (sessionToRemoved.ComnSession.Transport.IsSerial)
                {
                    sessionToRemoved.StopPing();
                }
            }
            else
            {
                // A busy session is looked up only when no idle session matched.
                taskToRemoved = CurrentTasks.ToList().FirstOrDefault(t => t.Session.Uuid == uuid);
            }

            if (taskToRemoved != null)
            {
                // 작업이 완료되지 않고 세션이 제거되면 미검증으로 취급함.
                CurrentTasks = new ConcurrentBag<IGnssTask>(CurrentTasks.Except(new[] { taskToRemoved }));
                // The code waiting on this task sees false, because its session was taken away
                // before it finished.
                taskToRemoved.TaskCompletion.SetResult(false);
                sessionToRemoved = taskToRemoved.Session;
            }

            // The queue is emptied and the remaining sessions are re-added one by one. Each re-add
            // re-sorts the queue and may start a task.
            SessionQueue = new ConcurrentQueue<IGnssSession>();

            foreach (var session in itemList)
            {
                await AddSession(session);
            }

            _sessionMonitor.Notify(SessionInfo);
            return sessionToRemoved;
        }

        public void RemoveAllSessions()
        {
            // TrySetCanceled is used, so tasks that have already completed do not throw.
            while (CurrentTasks.Count > 0)
            {
                if (!CurrentTasks.TryTake(out var task))
                {
                    break;
                }
                task.TaskCompletion.TrySetCanceled();
            }

            // SessionCount also counts busy tasks, so the loop actually ends when TryDequeue finds
            // no idle session left.
            while (SessionCount > 0 && SessionQueue.TryDequeue(out var session))
            {
                session.Dispose();
                session = null;
            }
        }

        public IDisposable Subscribe(IObserver<SessionInfo[]> observer)
        {
            // Only the latest subscription is kept, and it is the one disposed along with the
            // manager.
            _sessionSubscriber = _sessionMonitor.Subscribe(observer);
            return _sessionSubscriber;
        }

        /// <summary>
        /// Changes the shared sort helper, which affects only sorts done after this call.
        /// </summary>
        public void SetTaskPriority(List<Pq> priority) => _sortHelper.SetPriority(priority);
        public void SetFilePriority() => _sortHelper.SetFilePriority();
        public void SetCorrectionPriority() => _sortHelper.SetCorrectionPriority();

        #endregion

        #region Dispose

        /// <summary>
        /// When called from the finalizer (disposing false), nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                RemoveAllSessions();
                _sessionSubscriber?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~GnssSessionManager() => Dispose(false);

        #endregion
    }
}
