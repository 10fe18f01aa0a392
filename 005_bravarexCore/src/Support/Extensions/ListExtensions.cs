using System.Collections.Generic;

namespace bravarex.Core.Support.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Insert an item into a list so that it is sorted according to the specified comparison, or the default if not specified.
        /// </summary>
        /// <typeparam name="T">The list item type</typeparam>
        /// <param name="list">The list</param>
        /// <param name="item">The item to insert</param>
        /// <param name="comparer">An optional custom comparison.</param>
        public static void AddSorted<T>(this IList<T> list, T item, IComparer<T> comparer = null)
        {
            if (comparer == null)
            {
                comparer = Comparer<T>.Default;
            }

            // A linear scan, so each insert costs O(n) and assumes the list is already sorted by
            // the same comparer.
            int i = 0;
            // Stops at the first item not less than the new one, so an item equal to existing ones
            // goes before them.
            while (i < list.Count && comparer.Compare(list[i], item) < 0)
                ++i;
            list.Insert(i, item);
        }
    }
}
