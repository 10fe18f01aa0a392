/*
 * Unit checks of browse-side core types, driven by small in-file doubles. A proxy endpoint's id,
 * model name and single attribute are handed to MediaEndpoint, and the type pair it reports is
 * compared. A pin double's equality goes through PinsComparer. A MediaDatum's type tags decide the
 * playlist-container check. The last test covers SpotifyManager's static link handler once it has
 * been cleared. Each double answers only what its test reads: most other members return null, true
 * or false, or do nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using bravarex.Core.Browse;
using bravarex.Core.Browse.Spotify;
using bravarex.Core.Pins;
using bravarex.Core.Support.Extensions;
using CyreTro.Os.App;
using Xunit;
using MediaEndpoint = bravarex.Core.Browse.MediaEndpoint;

namespace Tests.Core
{
    public class BrowseCoreTests
    {
        /// <summary>
        /// Endpoint double. Only Id, ModelName and Attributes vary per test, and Udn mirrors Id, so
        /// each theory row differs from the others only in those values. The session, tab and
        /// further-info members are inert.
        /// </summary>
        private class Proxy : IProxyMediaEndpoint
        {
            public Proxy(string id, string modelName, params string[] attributes) { Id = id; ModelName = modelName; Attributes = attributes; }
            public string Id { get; }
            public string Name => "Endpoint";
            public string Udn => Id;
            public string Artwork => null;
            public string ModelName { get; }
            public string ModelInfo => null;
            public IEnumerable<string> Attributes { get; }
            public IDevice Device => null;
            public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, string[] aLocale) { }
            public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale) { }
            public Task<IMediaMetadata> GetFurtherInfo(IMediaMetadata aMetadata, CancellationToken aCancellationToken) => Task.FromResult(aMetadata);
            public void Dispose() { }
        }

        /// <summary>
        /// Discards every write. With returns the same instance, so chained context adds nothing
        /// and costs nothing.
        /// </summary>
        private class Log : meldaTo.ILog
        {
            public void Write(string aValue) { }
            public meldaTo.ILog With(string aKey, object aValue) => this;
            public meldaTo.ILogPrepender LogPrepender => null;
        }

        /// <summary>
        /// Pin double with a settable RoomId, Index and Title. Equals defers to PinsComparer, so
        /// the test exercises the app's comparison rather than a rule written here. UIIndex is
        /// one-based: Index 2 gives 3.
        /// </summary>
        private class Pin : IPin
        {
            public string RoomId { get; set; } = "room";
            public uint Index { get; set; }
            public uint UIIndex => Index + 1;
            public IMediaPreset MediaPreset => null;
            public string Title { get; set; } = "Album";
            public string PinUri => "pin://1";
            public string ArtworkUri => null;
            public bool IsAssigned => true;
            public bool CanShuffle => true;
            public bool IsShuffled => false;
            public bool Equals(IPin other) => new PinsComparer().Equals(this, other);
        }

        /// <summary>
        /// Each row gives an endpoint id, model name and one attribute, plus the type pair expected
        /// back. For example, id qobuz.com with a null model and attribute Search is expected to be
        /// StreamingService/Qobuz, while an unknown model on a uuid id is expected to fall to
        /// Music/UPnP.
        /// </summary>
        [Theory]
        [InlineData("uuid:server", "Simulated Media Server", "Device", EMediaEndpointType.Music, EMediaEndpointSubType.Device)]
        [InlineData("qobuz.com", null, "Search", EMediaEndpointType.StreamingService, EMediaEndpointSubType.Qobuz)]
        [InlineData("uuid:ks", "Home Server iTunes", "List", EMediaEndpointType.Music, EMediaEndpointSubType.Itunes)]
        [InlineData("uuid:other", "Some UPnP Server", "List", EMediaEndpointType.Music, EMediaEndpointSubType.UPnP)]
        public void EndpointReportedToBrowseIsClassified(string id, string model, string attribute, EMediaEndpointType type, EMediaEndpointSubType subType)
        {
            var endpoint = new MediaEndpoint(new Proxy(id, model, attribute), new Log());
            // Comparing the two values as one tuple shows both of them in a single failure
            // message.
            Assert.Equal((type, subType), (endpoint.Type, endpoint.SubType));
        }

        [Fact]
        public void PinWithChangedContentInSameSlotIsAReplacement()
        {
            // Two pins with the same slot and the default title are expected to be equal. Changing
            // only the Title at the same Index makes them unequal, so a slot whose content changed
            // counts as a different pin. Null is never equal.
            var before = new Pin { Index = 2 };
            Assert.True(before.Equals(new Pin { Index = 2 }));
            Assert.False(before.Equals(new Pin { Index = 2, Title = "Other album" }));
            Assert.False(before.Equals(null));
        }

        [Fact]
        public void OnlyAContainerOrFolderOfPlaylistsIsAPlaylistContainer()
        {
            var tags = new TagManager();
            // A datum typed with the container-title tag and the playlist tag qualifies. The same
            // playlist tag on an album-typed datum does not.
            Assert.True(new MediaDatum("playlists", tags.Container.Title, tags.Audio.Playlist).IsPlaylistContainerOrFolder());
            Assert.False(new MediaDatum("album", tags.Audio.Album, tags.Audio.Playlist).IsPlaylistContainerOrFolder());
        }

        [Fact]
        public void SpotifyWithoutPlatformHandlerCountsAsNotInstalled()
        {
            // With no handler set, IsSpotifyInstalled is expected to report false. OpenSpotifyApp
            // is then called only to show that it returns without throwing.
            SpotifyManager.SetSpotifyLinkHandler(null);
            Assert.False(SpotifyManager.IsSpotifyInstalled());
            SpotifyManager.OpenSpotifyApp();
        }
    }
}
