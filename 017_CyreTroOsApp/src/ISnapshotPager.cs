using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A thin synchronous wrapper around the read method of ISnapshotReader, aggregating results into a single array from the Total.
    /// </summary>
    public interface ISnapshotPager<T>
    {
        /// <summary>
        /// The number of items available; Read positions run from zero up to one below this value.
        /// </summary>
        uint Total { get; }
        /// <summary>
        /// Delivers the item at aPos through the callback.
        /// </summary>
        void Read(uint aPos, Action<T> aCallback);
        /// <summary>
        /// This property is write-only, so callers cannot read back which handler is installed.
        /// </summary>
        Action<Exception> ErrorCallback { set; }
    }
}
