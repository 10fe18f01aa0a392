using System;
using System.Threading;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Fixed view of a playlist; Total is the entry count at the time the snapshot was taken.
    /// </summary>
    public interface ISnapshot<T>
    {
        uint Total { get; }

        /// <summary>
        ///  Read aCount of entries, starting at aIndex, for aCallback. Callback is called on a background thread.
        /// </summary>
        /// <param name="aModifiedCallback">Action to call if playlist modified.</param>
        void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken,
            Action<IFragment<T>> aCallback,
            Action<Exception> aErrorCallback,
            Action aModifiedCallback);
    }
}
