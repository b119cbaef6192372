/*
 * Implements a push source guarded by a lock. Subscribe registers an observer once and returns a
 * handle whose Dispose removes it, and the Notify methods pass a value, an error or completion to
 * every registered observer. The observer list itself is the lock object, so notification,
 * subscription and removal through Unsubscriber are serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities
{
    public class Observable<T> : IObservable<T>
    {
        private readonly object _locker;
        private List<IObserver<T>> observers;

        public Observable()
        {
            observers = new List<IObserver<T>>();
            _locker = observers;
        }

        public void Notify(T obj)
        {
            lock (_locker)
            {
                // Iterates over a snapshot, so an observer can unsubscribe from inside its
                // callback on the same thread without breaking the loop, because the lock is
                // re-entrant. Callbacks run while the lock is held.
                foreach (var observer in observers.ToList())
                    observer.OnNext(obj);
            }
        }

        public void NotifyError(Exception ex)
        {
            lock (_locker)
            {
                foreach (var observer in observers.ToList())
                    observer.OnError(ex);
            }
        }

        public void NotifyCompleted()
        {
            lock (_locker)
            {
                foreach (var observer in observers.ToList())
                    observer.OnCompleted();
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (_locker)
            {
                // Subscribing the same observer again adds nothing but still returns a new handle;
                // disposing any of those handles removes the single entry.
                if (!observers.Contains(observer))
                    observers.Add(observer);
            }
            return new Unsubscriber(observers, observer);
        }

        private class Unsubscriber : IDisposable
        {
            private List<IObserver<T>> _observers;
            private readonly IObserver<T> _observer;

            public Unsubscriber(List<IObserver<T>> observers, IObserver<T> observer)
            {
                _observers = observers;
                _observer = observer;
            }

            public void Dispose()
            {
                lock (_observers)
                {
                    if (_observer != null && _observers.Contains(_observer))
                        _observers.Remove(_observer);
                }
            }
        }
    }
}
