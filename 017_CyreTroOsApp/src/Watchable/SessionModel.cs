/*
 * Keeps the current session snapshot in a watchable value so its watchers hear of each new
 * snapshot. The owner pushes snapshots through UpdateSnapshot and disposes the model to close
 * those watchers.
 */
using System;

namespace CyreTro.Os.App
{
    public interface IUpdateableSessionModel<T> : ISessionModel<T>, IDisposable
    {
        void UpdateSnapshot(IWatchableSnapshot<T> aSnapshot);
    }

    /// <summary>Publishes the latest snapshot, wrapped so watchers always get an object; it starts with no snapshot.</summary>
    public class SessionModel<T> : IUpdateableSessionModel<T>
    {
        private readonly Watchable<INeverNull<IWatchableSnapshot<T>>> iSnapshot;

        public SessionModel(IWatchableThread aThread)
        {
            // The starting value wraps default, so Snapshot.Value is an object from the start,
            // though its own Value is default until the first update.
            iSnapshot = new Watchable<INeverNull<IWatchableSnapshot<T>>>(aThread, "Snapshot", new NeverNull<IWatchableSnapshot<T>>(default));
        }

        public IWatchable<INeverNull<IWatchableSnapshot<T>>> Snapshot => iSnapshot;

        public void UpdateSnapshot(IWatchableSnapshot<T> aSnapshot)
        {
            // NeverNull does not override Equals, so each call counts as a change and notifies
            // every watcher, even when given the same snapshot again.
            iSnapshot.Update(new NeverNull<IWatchableSnapshot<T>>(aSnapshot));
        }

        public void Dispose()
        {
            iSnapshot.Dispose();
        }
    }
}
