/*
 * Internal grouping that adds a settable integer Index to LINQ's IGrouping.
 */
using System.Collections.Generic;
using System.Linq;

namespace bravarex.Core.Queue
{
    interface IIndexedGrouping<K, T> : IGrouping<K, T>, IEnumerable<T>
    {
        int Index { get; set; }
    }
}
