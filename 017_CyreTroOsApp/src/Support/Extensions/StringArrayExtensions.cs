/*
 * Joins values with commas, so {"a", "b"} gives "a,b".
 */
using System.Linq;

namespace CyreTro.Os.App.Support.Extensions
{
    public static class StringArrayExtensions
    {
        public static string ToCommaSeparatedValues(this string[] values)
        {
            return string.Join(",", values);
        }
    }
}
