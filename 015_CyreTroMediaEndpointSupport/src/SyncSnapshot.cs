/*
 * Serves an in-memory read-only list through ISnapshot without converting items. Read completes
 * synchronously, handing the callback a ListFragment over a deferred Skip/Take of the list, so an
 * index past the end yields an empty fragment. The error and modified callbacks are not called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CyreTro.MediaEndpoint.Support
{
    internal class ListFragment<T> : IFragment<T>
    {
        private readonly IEnumerable<T> iItems;
        private readonly uint iIndex;

        public ListFragment(uint aIndex, IEnumerable<T> aItems)
        {
            iIndex = aIndex;
            iItems = aItems;
        }

        public IEnumerable<T> Data => iItems;

        public uint Index => iIndex;
    }

    public class ListSnapshot<T> : ISnapshot<T>
    {
        private readonly IReadOnlyList<T> iList;

        public ListSnapshot(IReadOnlyList<T> aList)
        {
            iList = aList;
            // A null list gives a Total of 0.
            var total = aList != null ? aList.Count : 0;
            Total = (uint)total;
        }

        public uint Total { get; }

        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IFragment<T>> aCallback, Action<Exception> aErrorCallback, Action aModifiedCallback)
        {
            aCallback(new ListFragment<T>(aIndex, iList.Skip((int)aIndex).Take((int)aCount)));
        }
    }
}
