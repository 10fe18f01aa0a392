/*
 * Presents the user's cloud playlists as a proxy media endpoint. The constructor wires one client,
 * a datum factory, a change watcher, a modifier and a playlist manager, and sessions and playlist
 * edits share these objects. Sessions are built on the watchable thread and each gets the same
 * datum factory, change watcher and cancellation token. Playlist edits pass straight to the
 * playlist manager. Dispose cancels the shared token before tearing the parts down.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.CloudPlaylist.Clients;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using jalteZo;
using jalteZo.Helpers;

namespace CyreTro.CloudPlaylist.MediaEndpoint
{
    // Types of container/directory
    public enum ECloudPlaylistBrowseRoot
    {
        Playlists,
    }

    /// <summary>The cloud playlists as a media endpoint.</summary>
    public interface ICloudPlaylistMediaEndpoint : IProxyMediaEndpoint
    {
    }

    public interface ICloudPlaylistMediaEndpointFactory
    {
        /// <summary>
        /// The result comes back through aCallback and a failure through aError, rather than as a
        /// return value.
        /// </summary>
        void Create(
            CancellationToken aCancellationToken,
            Action<ICloudPlaylistMediaEndpoint> aCallback,
            Action<Exception> aError);
    }

    /// <summary>
    /// The language strings for the symenix
    /// </summary>
    public interface ILocalisation
    {
        string Playlists { get; }
    }

    /// <summary>The user's cloud playlists: sessions list and browse them, the IMediaEndpointPlaylists calls edit them (live sessions then fetch again).</summary>
    public class CloudPlaylistMediaEndpoint : ICloudPlaylistMediaEndpoint, IMediaEndpointPlaylists
    {
        /// <summary>
        /// Serves as both Id and Udn, keys the browse tree support and builds the artwork special
        /// URI, so changing it changes all of these together.
        /// </summary>
        public const string kId = "api.vendor.example";

        private readonly ITagManager tagManager;
        private readonly IWatchableThread watchableThread;
        private readonly CloudPlaylistClient client;
        private readonly Func<string[], ILocalisation> localisation;
        private readonly CloudPlaylistMediaDatumFactory datumFactory;
        private readonly CloudPlaylistChangeWatcher changeWatcher;
        private readonly CloudPlaylistModifier modifier;
        private readonly CloudPlaylistPlaylistManager playlists;
        /// <summary>
        /// One source for the endpoint's whole lifetime; its token is handed to the modifier and to
        /// every session, so the single Cancel in Dispose signals all of them.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public CloudPlaylistMediaEndpoint(ITagManager tagManager, IWatchableThread watchableThread, CloudPlaylistClient client, Func<string[], ILocalisation> localisation, ILog log)
        {
            this.tagManager = tagManager;
            this.watchableThread = watchableThread;
            this.client = client;
            this.localisation = localisation;
            // The same browse tree support goes to the datum factory and the playlist manager, so
            // both build items under this endpoint's id.
            var browseTreeSupport = new BrowseTreeSupport(kId, tagManager);
            datumFactory = new CloudPlaylistMediaDatumFactory(tagManager, browseTreeSupport);
            changeWatcher = new CloudPlaylistChangeWatcher();
            // The watcher's SignalChange is handed to the modifier as its change callback. The
            // modifier must exist before the playlist manager, which is built on it.
            modifier = new CloudPlaylistModifier(tagManager, client, cancellationTokenSource.Token, log, changeWatcher.SignalChange);
            playlists = new CloudPlaylistPlaylistManager(client, tagManager, browseTreeSupport, datumFactory, modifier);
        }

        /// <summary>
        /// No device stands behind this endpoint, so Device is null.
        /// </summary>
        public IDevice Device => null;
        public string Id => kId;
        public string Name => "Cloud Playlists";
        public string Udn => kId;
        public string Artwork => SpecialUri.MakeSpecialUri(kId);
        public string ModelName => "CloudPlaylists";
        public string ModelInfo => string.Empty;
        public IEnumerable<string> Attributes => new[] { "List", "Tabs" };
        public string ServiceId => playlists.ServiceId;

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, string[] aLocale)
        {
            // The session is built and handed to aCallback later on the watchable thread, not
            // during this call. The locale picks the localisation strings for that session alone.
            watchableThread.Schedule(() => aCallback(new CloudPlaylistMediaEndpointSession(tagManager, watchableThread, client,
                localisation(aLocale), cancellationTokenSource.Token, datumFactory, changeWatcher)));
        }

        // One tab: the playlists, listed by the playlist tag.
        public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
        {
            // Each tab is one string: the localised title, a comma, then the playlist tag id. For
            // example, a title "Playlists" with tag id 7 gives "Playlists,7".
            aCallback(new[] { $"{localisation(aLocale).Playlists},{tagManager.Playlist.Playlist.Id}" });
        }

        // The service holds nothing more about an item than its datum does.
        public Task<IMediaMetadata> GetFurtherInfo(IMediaMetadata aMetadata, CancellationToken aCancellationToken)
        {
            return Task.FromResult(aMetadata);
        }

        /// <summary>
        /// Every IMediaEndpointPlaylists call from here on forwards its arguments unchanged to the
        /// playlist manager and returns its task.
        /// </summary>
        public Task<IReadOnlyList<IMediaDatum>> GetAvailablePlaylists(IMediaMetadata itemToAdd, CancellationToken cancellationToken) => playlists.GetAvailablePlaylists(itemToAdd, cancellationToken);
        public Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation) => playlists.CreatePlaylist(creationInformation);
        public Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation, IReadOnlyList<IMediaMetadata> itemsToAdd) => playlists.CreatePlaylist(creationInformation, itemsToAdd);
        public Task<IPlaylistModifyResponse> ModifyPlaylistMetadata(IMediaDatum playlist, IMediaMetadata modificationInformation) => playlists.ModifyPlaylistMetadata(playlist, modificationInformation);
        public Task<IPlaylistClearResponse> ClearPlaylist(IMediaDatum playlist) => playlists.ClearPlaylist(playlist);
        public Task<bool> DeletePlaylist(IMediaDatum playlist) => playlists.DeletePlaylist(playlist);
        public Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd) => playlists.AddItemsToPlaylist(playlist, itemsToAdd);
        public Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd, int afterIndex) => playlists.AddItemsToPlaylist(playlist, itemsToAdd, afterIndex);
        public Task<IPlaylistRemoveResponse> RemoveItemsFromPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToRemove) => playlists.RemoveItemsFromPlaylist(playlist, itemsToRemove);
        public Task<IPlaylistMoveResponse> MovePlaylistItems(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToMove, int afterIndex) => playlists.MovePlaylistItems(playlist, itemsToMove, afterIndex);

        public void Dispose()
        {
            // Cancelling comes first, so operations holding the token are signalled before the
            // objects they use are disposed. The token source goes last because the modifier and
            // the sessions were given its token.
            cancellationTokenSource.Cancel();
            playlists.Dispose();
            modifier.Dispose();
            changeWatcher.Dispose();
            client.Dispose();
            cancellationTokenSource.Dispose();
        }
    }
}
