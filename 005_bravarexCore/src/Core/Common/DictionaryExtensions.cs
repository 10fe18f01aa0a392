namespace Core.Common
{
    /// <summary>
    /// A reducer copies a read-only dictionary before changing it, so the previous state stays as it was.
    /// </summary>
    public static class DictionaryExtensions
    {
        public static Dictionary<TKey, TValue> MutableCopy<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> source)
        {
            return source.ToDictionary(pair => pair.Key, pair => pair.Value);
        }
    }
}
