namespace bravarex.Core.Support
{
    public static class IndexOfExtensions
    {
        /// <summary>
        /// Position of the first item equal to the given one by the comparer, or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, T item, IEqualityComparer<T> comparer)
        {
            var index = 0;
            foreach (var element in source)
            {
                if (comparer.Equals(element, item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}
