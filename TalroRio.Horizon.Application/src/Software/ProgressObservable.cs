/*
 * Fans ProgressInfo updates out to subscribed observers, with one list and one lock shared by all
 * subscriptions. Subscribe registers an observer and returns a handle whose Dispose removes it
 * under that same lock. NotifyProgress delivers each update to the observers registered when the
 * call began.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalroRio.Horizon.Domain.ClientModels;

namespace TalroRio.Horizon.Application.Software;

internal class ProgressObservable : IObservable<ProgressInfo>
{
    private readonly List<IObserver<ProgressInfo>> _observers = new();
    private readonly object _lock = new();

    public IDisposable Subscribe(IObserver<ProgressInfo> observer)
    {
        lock (_lock)
        {
            _observers.Add(observer);
        }

        return new Unsubscriber(_observers, observer, _lock);
    }

    public void NotifyProgress(ProgressInfo progress)
    {
        lock (_lock)
        {
            // Iterating a copy lets an observer dispose its handle inside OnNext, because the lock
            // is reentrant on the same thread and Remove would otherwise change the list during
            // enumeration.
            foreach (var observer in _observers.ToList())
            {
                try
                {
                    // If one observer throws, the others still receive the update.
                    observer.OnNext(progress);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    private class Unsubscriber : IDisposable
    {
        private readonly List<IObserver<ProgressInfo>> _observers;
        private readonly IObserver<ProgressInfo> _observer;
        private readonly object _lock;

        public Unsubscriber(List<IObserver<ProgressInfo>> observers, IObserver<ProgressInfo> observer, object lockObj)
        {
            _observers = observers;
            _observer = observer;
            _lock = lockObj;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Remove drops only the first match, so an observer subscribed twice keeps
                // receiving updates after one handle is disposed.
                _observers.Remove(_observer);
            }
        }
    }
}
