/*
 * Uppercases the first character of a string, so "hello" gives "Hello".
 */
using System;
using System.Linq;

namespace CyreTro.Os.App.Support.Extensions
{
    public static class StringExtensions
    {
        public static string FirstCharToUpper(this string input)
        {
            switch (input)
            {
                case null:
                    throw new ArgumentNullException("input");
                case "":
                    throw new ArgumentException(@"input cannot be empty","input");
                default:
                    // ToUpper uses the current culture. The rest of the string is kept as it is.
                    return input.First().ToString().ToUpper() + input.Substring(1);
            }
        }
    }
}
