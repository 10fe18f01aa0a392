/*
 * A disposable refresh hook with an observable flag for startup search activity.
 */
using System;

namespace bravarex.Core.Support
{
    public interface ISupportInjectors : IDisposable
    {
        void Refresh(bool mdnsOnly, bool refreshWithDeviceLocations);

        IObservable<bool> ObservableStartupSearchActive { get; }
    }
}
