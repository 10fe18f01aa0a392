// Stand-in of a media server on the network: the small library of house.json browsed as albums and tracks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;

namespace Devices
{
    internal class MediaServer : IProxyMediaEndpoint, IDevice
    {
        private readonly ITopologyNetwork iNetwork;

        public MediaServer(ITopologyNetwork aNetwork, CpDevice aDevice)
        {
            iNetwork = aNetwork;
            Udn = aDevice.Udn();
            Name = aDevice.Data.GetProperty("name").GetString();
            ModelName = aDevice.Data.GetProperty("model").GetString();
            Albums = aDevice.Data.GetProperty("library").EnumerateArray().Select((a, i) => Album(a, i)).ToArray();
        }

        private static (IMediaDatum, IMediaDatum[]) Album(JsonElement aAlbum, int aIndex)
        {
            string title = aAlbum.GetProperty("title").GetString(), artist = aAlbum.GetProperty("artist").GetString(), artwork = aAlbum.GetProperty("artwork").GetString();
            var album = new MediaDatum(Meta.Of(title, null, artwork, artist, title), "album-" + aIndex, Meta.Tags.Audio.Album);
            var tracks = aAlbum.GetProperty("tracks").EnumerateArray().Select((t, j) => (IMediaDatum)new MediaDatum(
                Meta.Of(t.GetProperty("title").GetString(), t.GetProperty("uri").GetString(), artwork, artist, title, t.GetProperty("duration").GetUInt32()),
                $"track-{aIndex}-{j}")).ToArray();
            return (album, tracks);
        }

        public (IMediaDatum Album, IMediaDatum[] Tracks)[] Albums { get; }
        public IDevice Device => this;
        public string Id => Udn;
        public string Name { get; }
        public string Udn { get; }
        public string Artwork => null;
        public string ModelName { get; }
        public string ModelInfo => "Simulated media server";
        public IEnumerable<string> Attributes => new[] { "Browse", "List", "Device" };

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, string[] aLocale)
            => iNetwork.Schedule(() => aCallback(new LibrarySession(iNetwork, this)));
        public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
            => iNetwork.Schedule(() => aCallback(new string[0]));
        public Task<IMediaMetadata> GetFurtherInfo(IMediaMetadata aMetadata, CancellationToken aCancellationToken) => Task.FromResult(aMetadata);

        // A media server offers no player services.
        public void Create<T>(Action<T> aCallback, CancellationToken aCancellationToken) where T : IProxy { }

        public void Dispose() { }
    }

    /// <summary>Browse: the root lists the albums, an album its tracks; List by artist or album; Match narrows by artist or album.</summary>
    internal class LibrarySession : IMediaEndpointSession
    {
        private readonly ITopologyNetwork iNetwork;
        private readonly MediaServer iServer;

        public LibrarySession(ITopologyNetwork aNetwork, MediaServer aServer)
        {
            iNetwork = aNetwork;
            iServer = aServer;
            Snapshot = new Snapshot<IMediaDatum>(aNetwork, new IMediaDatum[0]);
        }

        public IReadOnlyList<EMediaEndpointSessionCapabilities> Capabilities => new EMediaEndpointSessionCapabilities[0];
        public IReadOnlyList<ITag> SortingOptions => new ITag[0];
        public int MaxItemCountForSortingAndFiltering => 0;
        public bool Sort(ITag tag) => false;
        public bool Filter(string query) => false;
        public Action<Exception> Error { set { } }
        public IWatchableSnapshot<IMediaDatum> Snapshot { get; private set; }

        public void Browse(IMediaDatum aDatum, Action aCallback, bool fromTrackCollector = false)
            => Show(aDatum == null ? iServer.Albums.Select(a => a.Album) : iServer.Albums.Where(a => a.Album.Id == aDatum.Id).SelectMany(a => a.Tracks), aCallback);

        public void List(ITag aTag, Action aCallback)
        {
            var albums = iServer.Albums.Select(a => a.Album);
            Show(aTag == Meta.Tags.Audio.Artist
                ? albums.GroupBy(a => a[aTag].Value).Select(g => (IMediaDatum)new MediaDatum(Meta.Of(g.Key, null, null, g.Key), "artist-" + g.Key, aTag))
                : albums, aCallback);
        }

        public void Match(ITag aTag, string aValue, Action aCallback)
        {
            var albums = iServer.Albums.Where(a => a.Album[aTag]?.Value == aValue);
            Show(aTag == Meta.Tags.Audio.Album ? albums.SelectMany(a => a.Tracks) : albums.Select(a => a.Album), aCallback);
        }

        private void Show(IEnumerable<IMediaDatum> aItems, Action aCallback)
        {
            var items = aItems.ToArray();
            iNetwork.Schedule(() =>
            {
                Snapshot = new Snapshot<IMediaDatum>(iNetwork, items);
                aCallback();
            });
        }

        public void Dispose() { }
    }
}
