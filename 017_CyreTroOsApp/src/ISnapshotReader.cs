using System;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// ISnapshotReader provides reading fragments of the snapshot arrays off the reactor thread.
    /// This is necessary because the reactor thread cannot expected to be continuously safe to
    /// be performing blocking operation (e.g. full fragment reads) because the operations are
    /// an order of magnitude slower (2ish seconds per fragment) than reactor tasks should be.
    /// </summary>
    public interface ISnapshotReader<T> : IDisposable
    {
        /// <summary>
        /// The item count of the whole snapshot; a fragment read must stay within it.
        /// </summary>
        uint Total { get; }
        /// <summary>
        /// Reads count items starting at index, for example index 100 and count 50 for items 100 to
        /// 149, and passes the fragment to the callback via the given thread.
        /// </summary>
        void Read(IWatchableThread thread, uint index, uint count, Action<IWatchableFragment<T>> callback);
        /// <summary>
        /// Same as the overload above, but the read can be cancelled with the token.
        /// </summary>
        void Read(IWatchableThread thread, uint index, uint count, CancellationToken cancellationToken, Action<IWatchableFragment<T>> callback);
    }
}
