/*
 * Manages a pool of receiver sessions and tasks. Sessions are added, found and removed by UUID,
 * and they are counted as free or busy. A session can be locked for a mode, either a specific one
 * by UUID or any one. Observers receive SessionInfo arrays.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Utilities;

namespace Gnss
  {
  internal interface IGnssSessionManager : IObservable<SessionInfo[]>, IDisposable
    {
    Task AddSession(IGnssSession session);
    Task AddTask(IGnssTask task);

    int SessionCount { get; }
    int FreeSessionCount { get; }
    int BusySessionCount { get; }

    SessionInfo[] SessionInfo { get; }

    Task<IGnssSession> RemoveSessionAsync(UUID uuid);
    void RemoveAllSessions();
    IGnssSession GetSessionByUuid(UUID uuid);

    IGnssSession NextSession { get; }
    
    /// <summary>
    /// Takes an ordered list of Pq values.
    /// </summary>
    void SetTaskPriority(List<Pq> priority);

    void SetFilePriority();
    void SetCorrectionPriority();
    Task<IGnssSession> LockSessionAsync(UUID uuid, GnssSessionMode mode);
    Task<IGnssSession> LockSessionAsync(GnssSessionMode mode);
    Task AddWaitingTask(IGnssSession session);
    }
  }
