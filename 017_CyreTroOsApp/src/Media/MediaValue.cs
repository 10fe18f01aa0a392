/*
 * Keeps a tag's strings as a fixed array, optionally splitting each input text into trimmed parts.
 * Value is the first string, or null when there are none.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace CyreTro.Os.App
{
    /// <summary>An immutable value; with split, each text is cut at the separator (or at , and ;) into trimmed, non-empty parts.</summary>
    public class MediaValue : IMediaValue
    {
        private static readonly char[] kSeparators = { ',', ';' };
        private readonly string[] iValues;

        public MediaValue(string aValue)
            : this(aValue, false)
        {
        }

        public MediaValue(string aValue, bool aSplit)
        {
            // A null text gives no strings at all, while a null inside a sequence passed to the
            // constructors below is kept as a null entry, because Split returns it unchanged.
            iValues = (aValue == null) ? new string[0] : Split(aValue, null, aSplit).ToArray();
        }

        [JsonConstructor]
        public MediaValue(IEnumerable<string> values)
            : this(values, null, false)
        {
        }

        public MediaValue(IEnumerable<string> aValues, string aSeparator, bool aSplit)
        {
            iValues = (aValues == null) ? new string[0] : aValues.SelectMany(v => Split(v, aSeparator, aSplit)).ToArray();
        }

        private static IEnumerable<string> Split(string aValue, string aSeparator, bool aSplit)
        {
            if (!aSplit || aValue == null)
                return new string[] { aValue };
            // With no separator given, both ',' and ';' cut, so " rock; pop,,jazz " gives "rock",
            // "pop", "jazz". A given separator is matched as a whole string.
            string[] parts = (aSeparator == null) ? aValue.Split(kSeparators) : aValue.Split(new string[] { aSeparator }, StringSplitOptions.None);
            return parts.Select(p => p.Trim()).Where(p => p.Length > 0);
        }

        public string Value { get { return iValues.FirstOrDefault(); } }

        public IEnumerable<string> Values { get { return iValues; } }
    }
}
