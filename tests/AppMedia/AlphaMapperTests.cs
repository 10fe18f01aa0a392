/*
 * Checks how AlphaMapper counts values by first letter. A sorted list gives a map of 28 counts,
 * while an unsorted list, or a numeric tag with the tag-based overload, gives null.
 * CreateAlphaMapAuto builds the map from one tag of each media datum.
 */
using System.Globalization;
using System.Linq;
using CyreTro.Os.App;
using Xunit;

namespace Tests.AppMedia
{
    public class AlphaMapperTests
    {
        private readonly AlphaMapper iMapper = new AlphaMapper(CultureInfo.InvariantCulture.CompareInfo, new meldaTo.Log());

        [Fact]
        public void SortedValuesAreCountedPerLetter()
        {
            uint[] map = iMapper.CreateAlphaMap(new[] { "1999", "apple", "Banana", "cherry", "Zulu" }).ToArray();

            // As asserted, "1999" lands in slot 0 and apple, Banana and cherry in slots 1 to 3, so
            // case does not matter. Zulu lands in slot 26. The total of 5 means each value is
            // counted exactly once.
            Assert.Equal(28, map.Length);
            Assert.Equal(1u, map[0]);
            Assert.Equal(new uint[] { 1, 1, 1 }, map.Skip(1).Take(3));
            Assert.Equal(1u, map[26]);
            Assert.Equal(5L, map.Sum(v => (long)v));
        }

        [Fact]
        public void UnsortedValuesGiveNoMap()
        {
            // "banana" comes before "apple", so the list is out of order and the result is null
            // rather than a map.
            Assert.Null(iMapper.CreateAlphaMap(new[] { "banana", "apple" }));
        }

        [Fact]
        public void AutoMapRetriesWithoutArticleAndPutsTrailingBracketsLast()
        {
            // Read as given, "The Beatles" sits between "Abba" and "Cream", so the titles are not
            // in order.
            var tags = new TagManager();
            var datums = new[] { "Abba", "The Beatles", "Cream", "[unknown]" }.Select(name =>
            {
                var datum = new MediaDatum(name);
                datum.Add(tags.Audio.Title, name);
                return (IMediaDatum)datum;
            });

            // The expected counts put "The Beatles" under B beside Abba and Cream, and the
            // bracketed "[unknown]" in the last slot, 27.
            uint[] map = iMapper.CreateAlphaMapAuto(datums, tags.Audio.Title).ToArray();

            Assert.Equal(new uint[] { 1, 1, 1 }, map.Skip(1).Take(3));
            Assert.Equal(1u, map[27]);
        }

        [Fact]
        public void NumericTagGivesNoMap()
        {
            var tags = new TagManager();
            // An empty input with the Year tag is still expected to give null, not an empty map.
            Assert.Null(iMapper.CreateAlphaMap(new IMediaDatum[0], tags.Audio.Year));
        }
    }
}
