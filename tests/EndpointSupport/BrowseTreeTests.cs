/*
 * Checks how BrowseTreeSupport builds and reads datum ids. A datum created under a service id is
 * expected to carry its type, key, its parents' path entries and any extra parameters. All of
 * these read back through GetDatumType, GetKeyId and Search. Supports is expected to accept only
 * ids made for the same service. A floating container is expected to keep its own segment and
 * query but not its parent's path.
 */
using System.Collections.Generic;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using Xunit;

namespace Tests.EndpointSupport
{
    public class BrowseTreeTests
    {
        private readonly TagManager tags = new TagManager();

        [Fact]
        public void DatumIdsCarryTheirPathTypeAndKey()
        {
            var support = new BrowseTreeSupport("qobuz.com", tags);
            // A null parent makes this a top-level container, stored under the path key level1
            // with value favourites.
            var favourites = support.CreateContainer(null, "level1", "favourites", tags.Container.Title);

            var album = support.CreateAlbum(favourites, "0060254", new Dictionary<string, string> { { "market", "GB" } });

            Assert.True(support.Supports(album));
            Assert.Equal(EDatumType.Album, support.GetDatumType(album));
            Assert.Equal("0060254", support.GetKeyId(album));
            // Read from the album, so the child is expected to carry its parent's path entry as
            // well as its own key.
            Assert.Equal("favourites", support.Search(album, "level1"));
            // Passing true reads from the additional parameters rather than the path.
            Assert.Equal("GB", support.Search(album, "market", true));
            Assert.False(new BrowseTreeSupport("tidal.com", tags).Supports(album));
        }

        [Fact]
        public void AdditionalParamsAreReadBackAsGiven()
        {
            var support = new BrowseTreeSupport("qobuz.com", tags);

            // The value holds &, =, % and #, each of which would split or cut a query string
            // unless escaped. It must read back unchanged.
            var playlist = support.CreatePlaylist(null, "7", new Dictionary<string, string> { { "q", "rock&roll=100%#1" } });

            Assert.Equal("rock&roll=100%#1", support.Search(playlist, "q", true));
            Assert.Equal(EDatumType.Playlist, support.GetDatumType(playlist));
        }

        [Fact]
        public void FloatingContainerKeepsOnlyItsOwnPathAndEscapedQuery()
        {
            var support = new BrowseTreeSupport("tidal.com", tags);
            var artist = support.CreateArtist(null, "3346");

            var query = new Dictionary<string, string> { { "q", "rock&roll" } };
            var search = support.CreateFloatingContainer(artist, "search", "all", query, tags.Container.Title);

            // The same inputs must give the same id, so a floating container can be rebuilt and
            // still match.
            Assert.Equal(search.Id, support.CreateFloatingContainer(artist, "search", "all", query, tags.Container.Title).Id);
            Assert.Equal(EDatumType.Container, support.GetDatumType(search));
            Assert.Equal("rock&roll", support.Search(search, "q", true));
            // The artist's key is absent, so the parent's path is not carried into the floating
            // container.
            Assert.Null(support.Search(search, support.IdKeyName(EDatumType.Artist)));

            var orphan = support.CreateFloatingContainer(null, "search", "all", query, tags.Container.Title);
            // With no parent, only the container's own segment and query remain.
            Assert.Equal("all", support.Search(orphan, "search"));
            Assert.Equal("rock&roll", support.Search(orphan, "q", true));
        }
    }
}
