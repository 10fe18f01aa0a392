/*
 * Checks that a media datum survives TagManager's JSON serialisation. Id, type, tag values and key
 * order must all come back unchanged. Another JSON layout, an array that names types and keys by
 * numeric Id, must load through DeserializeDatums. A datum with no type and no tags must
 * round-trip empty.
 */
using System.Linq;
using CyreTro.Os.App;
using CyreTro.Os.App.Support.Extensions;
using Xunit;

namespace Tests.AppMedia
{
    public class MediaDatumTests
    {
        private readonly ITagManager iTags = new TagManager();

        [Fact]
        public void DatumSurvivesItsJsonForm()
        {
            var datum = new MediaDatum("album/7", iTags.Audio.Album);
            datum.AddTitleTag("Kind of Blue");
            // The artist text joins two names with "; ". The copy is expected to hold them as two
            // separate values.
            datum.AddArtistTag("Miles Davis; John Coltrane");
            datum.AddRelatedArtistIDs(new uint[] { 4, 9 });

            IMediaDatum copy = iTags.DeserializeDatum(iTags.SerializeDatum(datum));

            Assert.Equal("album/7", copy.Id);
            Assert.Same(iTags.Audio.Album, Assert.Single(copy.Type));
            Assert.Equal("Kind of Blue", copy[iTags.Audio.Title].Value);
            Assert.Equal(new[] { "Miles Davis", "John Coltrane" }, copy[iTags.Audio.Artist].Values);
            Assert.Equal(new[] { "4", "9" }, copy[iTags.Audio.RelatedArtistIDs].Values);
            // This compares the keys in sequence, so the copy must keep the original's tag order,
            // not just the same set of tags.
            Assert.Equal(datum.Select(p => p.Key), copy.Select(p => p.Key));
        }

        [Fact]
        public void OlderSerializedShapeStillLoads()
        {
            // In this layout the type and each metadata key are referred to only by a numeric Id,
            // and each value carries both Value and Values.
            string v1 = "[{\"Id\":\"t1\",\"Type\":[{\"Id\":119}],\"Metadata\":[{\"Key\":{\"Id\":118},\"Value\":{\"Value\":\"So What\",\"Values\":[\"So What\"]}}]}]";

            IMediaDatum datum = iTags.DeserializeDatums(v1).Single();

            Assert.Equal("t1", datum.Id);
            Assert.Same(iTags.Audio.Track, datum.Type.Single());
            Assert.Equal("So What", datum[iTags.Audio.Title].Value);
        }

        [Fact]
        public void DatumWithoutMetadataKeepsItsEmptyForm()
        {
            var datum = new MediaDatum("root");

            IMediaDatum copy = iTags.DeserializeDatum(iTags.SerializeDatum(datum));

            Assert.Empty(copy.Type);
            Assert.Empty(copy);
            // Reading a tag the datum lacks is expected to give null rather than throw.
            Assert.Null(copy[iTags.Audio.Title]);
        }
    }
}
