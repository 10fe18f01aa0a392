using System.Collections.Generic;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// This interface defines a portion of a collection of <typeparamref name="T"/> instances, based on a
    /// function of index and the data size (length minus the starting index).
    /// </summary>
    /// <typeparam name="T">The type of data that is in the <see cref="Data"/> instance.</typeparam>
    public interface IFragment<T>
    {
        /// <summary>
        /// Gets the index of the first element into the fragment.
        /// </summary>
        uint Index { get; }

        /// <summary>
        /// Gets the data in the fragment.
        /// </summary>
        IEnumerable<T> Data { get; }
    }
}
