/*
 * Upper-cases the first character using the current culture, so "abc" gives "Abc"; null or empty
 * input returns an empty string.
 */
using System;

namespace bravarex.Core
{
    public static class Utils
    {
        public static string CapitailseFirstLetter(this string source)
        {
            if (String.IsNullOrEmpty(source))
            {
                return String.Empty;
            }

            char[] a = source.ToCharArray();
            a[0] = Char.ToUpper(a[0]);
            return new string(a);
        }
    }
}
