/*
 * Registration contract: a watchable job and next-contact time, a callback-driven refresh, and
 * remind-me-later.
 */
using System;
using CyreTro.Os.App;

namespace garviZo
{
    public interface IRegistration
    {
        IWatchable<Job> Action { get; }
        IWatchable<DateTime> NextContact { get; }
        void Refresh(bool aForceContact, Action<bool> aCallback);
        bool RemindMeLater();
    }
}
