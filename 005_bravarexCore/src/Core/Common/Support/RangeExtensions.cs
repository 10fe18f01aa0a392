namespace Core.Common.Support
{
    /// <summary>
    /// The items of a sequence that a range covers, in order.
    /// </summary>
    public static class RangeExtensions
    {
        public static IEnumerable<T> ElementsInRange<T>(this IEnumerable<T> source, Range range)
        {
            return source.Skip(range.Start).Take((int)range.Length);
        }
    }
}
