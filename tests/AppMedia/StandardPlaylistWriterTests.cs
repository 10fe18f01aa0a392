/*
 * Drives StandardPlaylistWriter against FakePlaylist, an in-memory IPlaylistWriter. The tests
 * check the order of URIs and the playing URI after each kind of write. FakePlaylist stores (id,
 * uri) pairs in playlist order, taking ids from a counter. Preset and PresetId hand those ids back
 * so the writer can aim Insert and Delete at existing entries. The playlist field is shared within
 * a test while each call makes a fresh writer, so one call sets up state that a later call works
 * on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Os.App;
using Xunit;

namespace Tests.AppMedia
{
    public class StandardPlaylistWriterTests
    {
        private readonly TagManager iTags = new TagManager();
        /// <summary>
        /// A capacity of 10 is more than any of these tests adds. The full-playlist test builds its
        /// own fake with room for 2.
        /// </summary>
        private readonly FakePlaylist iPlaylist = new FakePlaylist(10);

        /// <summary>
        /// A new writer per call, so nothing carries between calls except the shared fake playlist.
        /// </summary>
        private IStandardPlaylistWriter Writer()
        {
            return new StandardPlaylistWriter(iTags, iPlaylist, new meldaTo.Log());
        }

        private IMediaDatum Track(string aUri)
        {
            var datum = new MediaDatum(aUri);
            datum.Add(iTags.Audio.Uri, aUri);
            return datum;
        }

        private IMediaDatum[] Tracks(params string[] aUris)
        {
            return aUris.Select(Track).ToArray();
        }

        [Fact]
        public async Task PlayFromHerePutsPriorTracksFirstAndPlaysTheChosenOne()
        {
            // The expected result has no "old", so PlayFromHere is checked to replace the existing
            // content, not add to it.
            await Writer().PlayLater(Tracks("old"));

            await Writer().PlayFromHere(Tracks("c1", "c2"), Tracks("p1", "p2"));

            // The prior tracks p1 and p2 go first, and the chosen c1 is the one flagged to play.
            Assert.Equal(new[] { "p1", "p2", "c1", "c2" }, iPlaylist.Uris);
            Assert.Equal("c1", iPlaylist.Playing);
        }

        [Fact]
        public async Task ReorderMovesPresetsTogetherAfterTheTarget()
        {
            await Writer().PlayLater(Tracks("a", "b", "c", "d"));
            var presets = iPlaylist.Presets(iTags);

            // Moving c and d (presets 2 and 3) after a (preset 0) gives a, c, d, b. Playing stays
            // null because no insert so far asked to play.
            await Writer().Reorder(presets[0], new[] { presets[2], presets[3] });

            Assert.Equal(new[] { "a", "c", "d", "b" }, iPlaylist.Uris);
            Assert.Null(iPlaylist.Playing);
        }

        [Fact]
        public async Task PlayNextInsertsAfterTheCurrentTrackInOrder()
        {
            await Writer().Play(Tracks("a", "b"));

            // Two InsertNext calls on the fake would each land straight after "a" and give a, n2,
            // n1, b. The expected a, n1, n2, b therefore checks that the second track follows the
            // first.
            await Writer().PlayNext(Tracks("n1", "n2"));

            Assert.Equal(new[] { "a", "n1", "n2", "b" }, iPlaylist.Uris);
            Assert.Equal("a", iPlaylist.Playing);
        }

        [Fact]
        public async Task FullPlaylistStopsTheAddQuietlyKeepingWhatWentIn()
        {
            // With room for 2, the third add gets a faulted task carrying PlaylistFullException.
            // The awaited Play is still expected to finish without throwing, keeping a and b.
            var playlist = new FakePlaylist(2);
            var writer = new StandardPlaylistWriter(iTags, playlist, new meldaTo.Log());

            await writer.Play(Tracks("a", "b", "c"));

            Assert.Equal(new[] { "a", "b" }, playlist.Uris);
        }

        /// <summary>A playlist kept in memory, answering inserts as a device does.</summary>
        private class FakePlaylist : IPlaylistWriter
        {
            /// <summary>
            /// Key is the entry id and Value its URI. List order is playlist order.
            /// </summary>
            private readonly List<KeyValuePair<string, string>> iEntries = new List<KeyValuePair<string, string>>();
            /// <summary>
            /// Pre-incremented in Add, so the first id is "1". Ids are never reused, even after
            /// Delete.
            /// </summary>
            private int iNextId;

            public FakePlaylist(uint aMax)
            {
                TracksMax = aMax;
            }

            public uint TracksMax { get; }
            /// <summary>
            /// Holds a URI, not an id. Only an add with aPlay sets it and only DeleteAll clears it,
            /// so Delete leaves it unchanged.
            /// </summary>
            public string Playing { get; private set; }
            public string[] Uris { get { return iEntries.Select(e => e.Value).ToArray(); } }

            /// <summary>
            /// Wraps each entry in its current order, keeping its id so a preset can be turned back
            /// into an identifier.
            /// </summary>
            public IMediaPreset[] Presets(ITagManager aTags)
            {
                return iEntries.Select(e => (IMediaPreset)new Preset(aTags, e.Key, e.Value)).ToArray();
            }

            public Task<IMediaPresetIdentifier> Insert(IMediaPresetIdentifier aAfterId, string aUri, IMediaMetadata aMetadata, bool aPlay)
            {
                // A null id inserts at the start. An unknown id also gives index 0, since
                // FindIndex returns -1.
                int index = (aAfterId == null) ? 0 : iEntries.FindIndex(e => e.Key == aAfterId.Id) + 1;
                return Add(index, aUri, aPlay);
            }

            public Task<IMediaPresetIdentifier> InsertNext(string aUri, IMediaMetadata aMetadata, bool aPlay)
            {
                // When nothing is playing, or the playing URI is no longer present, FindIndex
                // gives -1 and the track goes to index 0.
                int playing = iEntries.FindIndex(e => e.Value == Playing);
                return Add(playing + 1, aUri, aPlay);
            }

            public Task<IMediaPresetIdentifier> InsertEnd(string aUri, IMediaMetadata aMetadata, bool aPlay)
            {
                return Add(iEntries.Count, aUri, aPlay);
            }

            private Task<IMediaPresetIdentifier> Add(int aIndex, string aUri, bool aPlay)
            {
                // Capacity is checked before inserting and reported through a faulted task, not a
                // thrown exception.
                if (iEntries.Count >= TracksMax)
                    return Task.FromException<IMediaPresetIdentifier>(new PlaylistFullException());
                // For example, after three adds the next entry gets id "4", whatever was deleted
                // in between.
                string id = (++iNextId).ToString();
                iEntries.Insert(aIndex, new KeyValuePair<string, string>(id, aUri));
                if (aPlay)
                    Playing = aUri;
                return Task.FromResult<IMediaPresetIdentifier>(new PresetId(id));
            }

            public Task Delete(IMediaPresetIdentifier aId)
            {
                // Removes only the matching entry, and does nothing for an unknown id.
                iEntries.RemoveAll(e => e.Key == aId.Id);
                return Task.CompletedTask;
            }

            public Task DeleteAll()
            {
                iEntries.Clear();
                Playing = null;
                return Task.CompletedTask;
            }
        }

        private class PresetId : IMediaPresetIdentifier
        {
            public PresetId(string aId)
            {
                Id = aId;
            }

            public string Id { get; }
        }

        /// <summary>
        /// A preset carrying a fake entry's URI tag and id. Play does nothing, and CreateIdentifier
        /// returns the id so the writer can insert after this entry.
        /// </summary>
        private class Preset : MediaPreset
        {
            private readonly string iId;

            public Preset(ITagManager aTags, string aId, string aUri)
            {
                iId = aId;
                Add(aTags.Audio.Uri, aUri);
            }

            public override Task Play()
            {
                return Task.CompletedTask;
            }

            public override IMediaPresetIdentifier CreateIdentifier()
            {
                return new PresetId(iId);
            }
        }
    }
}
