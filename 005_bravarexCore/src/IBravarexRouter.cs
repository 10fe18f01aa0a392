/*
 * Disposable router with a navigation flag and a stream of its changes.
 */
using System;

namespace bravarex.Core
{
    public interface IBravarexRouter : IDisposable
    {
        bool IsNavigating { get; }
        IObservable<bool> WhenIsNavigatingChanges { get; }

        void Start();
    }
}
