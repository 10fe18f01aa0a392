/*
 * Counts how many values in an already sorted list start with each letter and returns 28 buckets:
 * one for values sorting before "A", one for each letter A to Z, and one for everything after "Z".
 * Only the first character of each value is compared, using the supplied CompareInfo and, by
 * default, ignoring case. The media-datum overloads first pull tag values from each datum. The
 * Auto variant counts trailing bracketed values into the last bucket and, if the list is not in
 * letter order, retries with a leading "the " removed. Failures are logged and returned as null.
 */
using meldaTo;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Provides methods for A-Z alpha-map generation
    /// </summary>
    public class AlphaMapper
    {
        /// <summary>
        /// Comparer used for every first-character comparison; the single-argument constructor
        /// takes the current culture's comparer.
        /// </summary>
        readonly CompareInfo iCompareInfo;
        private readonly ILog iLog;

        public AlphaMapper(ILog aLog)
            : this(CultureInfo.CurrentCulture.CompareInfo, aLog)
        {
        }

        public AlphaMapper(CompareInfo aCompareInfo, ILog aLog)
        {
            iCompareInfo = aCompareInfo;
            iLog = aLog;
        }

        public bool IsLessThan(String aString1, String aString2, CompareOptions aOptions)
        {
            return (iCompareInfo.Compare(aString1, aString2, aOptions) < 0);
        }

        public bool IsGreaterThan(String aString1, String aString2, CompareOptions aOptions)
        {
            return (iCompareInfo.Compare(aString1, aString2, aOptions) > 0);
        }

        /// <summary>
        /// Reduces each value to a one-character string so that comparisons with the letter
        /// boundaries look only at its initial.
        /// </summary>
        IEnumerable<string> GetFirstCharacters(IEnumerable<string> aValues)
        {
            foreach (var lValue in aValues)
            {
                if (String.IsNullOrEmpty(lValue))
                {
                    // character '\0' is treated as very low order
                    yield return new String('\0', 1);
                }
                else
                {
                    yield return lValue.Substring(0, 1);
                }
            }
        }

        public IEnumerable<UInt32> CreateAlphaMap(IEnumerable<String> aValues)
        {
            return CreateAlphaMap(aValues, CompareOptions.IgnoreCase);
        }

        public IEnumerable<UInt32> CreateAlphaMap(IEnumerable<String> aValues, CompareOptions aOptions)
        {
            IEnumerable<string> lValues = GetFirstCharacters(aValues);
            // Bucket layout: index 0 holds values before "A", indexes 1 to 26 hold A to Z, and
            // index 27 holds values after "Z".
            UInt32[] lMap = new UInt32[28];
            var lEnumerator = lValues.GetEnumerator();
            // lIndexCount is the bucket currently being filled; lIndexForValueCount follows the
            // position of the current value for the error message.
            int lIndexCount = 0;
            int lIndexForValueCount = 0;

            // move to first element
            if (!lEnumerator.MoveNext())
            {
                iLog.Write("AlphaMap: failed alphamap due to no iterable items");
                return null;
            }

            // loop through A-Z
            String lLastCharacter = null;
            String alpha = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            // On each letter's pass, every value sorting below that letter is counted into the
            // previous bucket. With "apple", "Axe", "bob" and IgnoreCase, the A pass counts
            // nothing, the B pass counts two into bucket 1, and the C pass counts "bob" into
            // bucket 2. The input then ends, giving 0, 2, 1 followed by zeros.
            for(int i = 0; i < alpha.Length; i++)
            {
                var lCharacter = new String(alpha[i], 1);
                while (IsLessThan(lEnumerator.Current, lCharacter, aOptions))
                {
                    lMap[lIndexCount]++;
                    // Running out of values returns the map as filled so far, and all later
                    // buckets stay zero.
                    if (!lEnumerator.MoveNext())
                    {
                        return lMap;
                    }

                    lIndexForValueCount++;

                    // A value that sorts below the previous letter boundary means the input is out
                    // of letter order, so the whole map is rejected with null.
                    if (lLastCharacter != null && IsLessThan(lEnumerator.Current, lLastCharacter, aOptions))
                    {
                        String lValue = aValues.Skip(lIndexForValueCount).Take(1).Single();
                        iLog.Write(String.Format("AlphaMap: failed alphamap due to {0} < {1}", lValue, lLastCharacter));
                        return null;
                    }
                }

                lLastCharacter = lCharacter;
                lIndexCount++;
            }

            // move past everything starting A-Z
            while (!IsGreaterThan(lEnumerator.Current, "Z", aOptions))
            {
                // After the letter loop lIndexCount is 26, so values that do not sort after "Z"
                // are counted into the Z bucket.
                lMap[lIndexCount]++;
                if (!lEnumerator.MoveNext())
                {
                    return lMap;
                }
            }

            // move from A-Z index to everything else index
            lIndexCount++;

            // add remaining to everything else index
            do
            {
                // The enumerator arrives here on the first value after "Z". The do-while counts
                // that value into bucket 27 before it advances.
                lMap[lIndexCount]++;
            }
            while (lEnumerator.MoveNext());

            return lMap;
        }

        public IEnumerable<UInt32> CreateAlphaMap(IEnumerable<IMediaDatum> aValues, ITag aTag)
        {
            // Null or numeric tags get no alpha map.
            if (aTag == null || aTag.IsNumeric) {
                iLog.Write(string.Format("AlphaMap: failed alphamap due to null or numeric tag"));
                return null;
            }

            IEnumerable<String> lTagValues = GetTagValues(aValues, aTag);

            // For articled tags a leading "the " is removed once before counting, with no retry on
            // failure, unlike CreateAlphaMapAuto.
            if (aTag.IsArticled)
            {
                lTagValues = RemoveArticle(lTagValues);
            }

            return CreateAlphaMap(lTagValues);
        }

        /// <summary>
        /// True only for strings longer than two characters that start with '[' and end with ']'.
        /// "[a]" qualifies; "[]" does not.
        /// </summary>
        private bool IsBracketed(string aValue)
        {
            if (aValue.Length > 2)
            {
                if (aValue[0] == '[' && aValue[aValue.Length - 1] == ']')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts bracketed values from the start of the sequence and stops at the first value that
        /// is not bracketed.
        /// </summary>
        private UInt32 InitialBracketedElements(IEnumerable<String> aValues) 
        {
            UInt32 lItem = 0;
            foreach (var lValue in aValues)
            {
                if (!IsBracketed(lValue))
                {
                    break;
                }

                lItem++;
            }
            return lItem;
        }

        /// <summary>
        /// Adds aValue to the final element only, which in a 28-entry map is the after-"Z" bucket.
        /// Count() is taken first so that the countdown reaches 1 on the last item.
        /// </summary>
        private IEnumerable<UInt32> AddToLast(IEnumerable<UInt32> aMap, UInt32 aValue)
        {
            var lCount = aMap.Count();
            foreach (var lValue in aMap)
            {
                if (lCount == 1) // Last item
                {
                    yield return lValue + aValue;
                }
                else
                {
                    yield return lValue; 
                }
                lCount--;
            }
        }

        public IEnumerable<UInt32> CreateAlphaMapAuto(IEnumerable<IMediaDatum> aValues, ITag aTag)
        {
            if (aTag == null || aTag.IsNumeric)
            {
                iLog.Write(String.Format("AlphaMap: failed alphamap due to null or numeric tag"));
                return null;
            }

            IEnumerable<String> lTagValues = GetTagValues(aValues, aTag);

            // get number of initial bracketed elements 
            UInt32 lBracketedElements =
                InitialBracketedElements(Enumerable.Reverse(lTagValues));

            // Reversing the values makes the bracket count apply to the end of the list, so "a",
            // "[x]", "[y]" gives 2. Those trailing values are cut off before counting and added
            // back to the last bucket, so where they sort relative to "Z" does not matter.
            IEnumerable<String> lTagValuesWithoutBrackets = 
                lTagValues.Take(lTagValues.Count() - (Int32)lBracketedElements);

            // try generating alpha map
            var lAlphaCount = CreateAlphaMap(
                lTagValuesWithoutBrackets, CompareOptions.IgnoreCase);
            if (lAlphaCount != null)
            {
                return AddToLast(lAlphaCount, lBracketedElements);
            }

            // retry removing the article
            iLog.Write(String.Format("AlphaMap: failed first attempt, retry removing article"));
            // Second attempt over the same bracket-free values with "the " removed, so names
            // sorted as if the article were absent come out in order.
            lAlphaCount = CreateAlphaMap(RemoveArticle(lTagValuesWithoutBrackets), CompareOptions.IgnoreCase);
            if (lAlphaCount != null)
            {
                return AddToLast(lAlphaCount, lBracketedElements);
            }

            iLog.Write(String.Format("AlphaMap: failed second attempt after removing article"));
            return null;
        }

        /// <summary>
        /// Yields exactly one string per datum so the counts stay aligned with the input. A datum
        /// without the tag repeats the first character of the previous tagged value, or an empty
        /// string before any, which keeps it in its neighbour's bucket.
        /// </summary>
        private IEnumerable<String> GetTagValues(IEnumerable<IMediaDatum> aValues, ITag aTag)
        {
            string lastValueFirstChar = string.Empty;

            foreach (var lDatum in aValues)
            {
                var tag = lDatum[aTag];
                if (tag != null)
                {
                    lastValueFirstChar = tag.Value.Substring(0, 1);
                    yield return tag.Value;
                }
                else
                {
                    yield return lastValueFirstChar;
                }
            }
        }

        private IEnumerable<String> RemoveArticle(IEnumerable<String> aValues)
        {
            foreach (var lValue in aValues)
            {
                // The match is ordinal and case-insensitive, and the space is required: "The Who"
                // becomes "Who", while "Theatre" is unchanged.
                if (lValue.StartsWith("the ", StringComparison.OrdinalIgnoreCase))
                {
                    yield return lValue.Substring(4);
                }
                else
                {
                    yield return lValue;
                }
            }
        }
    }
}
