/*
 * Runs a cloud playlist server behind loopback HTTP clients. It registers a playlist manager and a
 * store whose only middleware is the playlist middleware, then waits for the cloud endpoint to be
 * reported. One test asks the endpoint's handler for playlists, dispatches an add, and reads the
 * server's items over HTTP. The other test dispatches for an unregistered endpoint id. Outcomes
 * come back as notification messages that tests take with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using bravarex.Core;
using bravarex.Core.Browse.CloudPlaylist;
using bravarex.Core.Browse.Store;
using Core.Common.Notifications;
using CyreTro.CloudPlaylist.Sessions;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using Redux;
using Servers;
using StreamingService;
using Tests.Clients;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.Core2
{
    /// <summary>Adding tracks to a cloud playlist the app's way: MediaEndpointCloudPlaylist registered with 027's playlist manager, AddToSingleAction through the playlist middleware, to the stand-in.</summary>
    public class PlaylistTests : INotificationManager, ILocalisedTextProvider, IDisposable
    {
        private const string kSundayMorning = "5b0f2c1e-8a34-4c1d-9d0e-3f6a7b2c9e01";
        private readonly CloudPlaylistServer iServer = new CloudPlaylistServer();
        private readonly TestThread iThread = new TestThread();
        private readonly IMediaEndpointPlaylistManager iPlaylists;
        /// <summary>
        /// TryTake with a timeout lets a test block until the dispatched action's notice arrives.
        /// </summary>
        private readonly BlockingCollection<string> iNotices = new BlockingCollection<string>();
        private readonly LoopbackClients iClients;
        private readonly MediaEndpointCloudPlaylist iCloud;
        private readonly Store<AppState> iStore;
        private readonly IProxyMediaEndpoint iEndpoint;

        public PlaylistTests()
        {
            iClients = new LoopbackClients(iServer);
            Shared.Get<ILocalisedTextProvider>(this);
            Shared.Get<IMediaEndpointPlaylistManager>(new MediaEndpointPlaylistManager());
            // The middleware receives iStore through a lambda because the store is created only on
            // the next lines, with this middleware. The field is read when the lambda runs, not
            // now.
            var middleware = new MediaEndpointPlaylistMiddleware(new meldaTo.Log(), this, () => iStore);
            // The manager is resolved back from the container, because Shared.Get may have kept
            // one registered earlier instead of the new one.
            iPlaylists = MvvmCross.Mvx.IoCProvider.Resolve<IMediaEndpointPlaylistManager>();
            iStore = new Store<AppState>((s, a) => s, new AppState(), middleware.Dispatch);
            var added = new TaskCompletionSource<IProxyMediaEndpoint>();
            // The register callback adds the endpoint to the manager and completes added, so the
            // wait below ends once the endpoint is registered.
            iCloud = new MediaEndpointCloudPlaylist(iThread, iClients, new meldaTo.Log(), new CloudPlaylistAccessToken(() => { }, "token-1"),
                e => { iPlaylists.Register(e); added.SetResult(e); }, e => iPlaylists.UnRegister(e));
            // Construction blocks for up to 10 seconds, and a timeout here fails the test before
            // it starts.
            Assert.True(added.Task.Wait(TimeSpan.FromSeconds(10)), "timed out");
            iEndpoint = added.Task.Result;
        }

        public void Dispose()
        {
            // The cloud playlist is disposed before the thread it runs on and the server its
            // clients talk to.
            iCloud.Dispose();
            iThread.Dispose();
            iServer.Dispose();
        }

        public string Language => "en";
        public string Text(string key, string comment) => comment;
        public void ShowNotification(INotification notification) => iNotices.Add(notification.Message);
        public void UpdateNotification(INotification updatedNotification) { }
        public void DismissNotification(uint notificationId) { }

        /// <summary>
        /// Builds a track carrying only a title and a URI formed from that title. The first test
        /// later searches the service's items for that URI.
        /// </summary>
        private static MediaMetadata Track(string aTitle)
        {
            var tags = new TagManager();
            var track = new MediaMetadata();
            track.Add(tags.Audio.Title, aTitle);
            track.Add(tags.Audio.Uri, $"http://media.example/{aTitle}.flac");
            return track;
        }

        [Fact]
        public async Task TrackAddedToACloudPlaylistReachesTheService()
        {
            var handler = iPlaylists.GetHandlerFor(iEndpoint.Id);
            var offered = await handler.GetAvailablePlaylists(Track("Night Drive"), CancellationToken.None);
            // Single fails unless exactly one offered playlist is titled Sunday Morning.
            var playlist = offered.Single(p => p[new TagManager().Playlist.Title].Value == "Sunday Morning");

            iStore.Dispatch(new AddToSingleAction(iEndpoint.Id, playlist, new[] { Track("Night Drive") }, "added", "failed"));

            // 'added' is the success text passed with the action, so receiving it rather than
            // 'failed' shows which outcome the middleware reported.
            Assert.True(iNotices.TryTake(out var notice, TimeSpan.FromSeconds(10)));
            Assert.Equal("added", notice);
            // The server is queried directly with the same bearer token, so the check sees what
            // the service stored, not what the app believes.
            using (var client = iClients.CreateClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "token-1");
                var items = await client.GetStringAsync($"https://api.vendor.example/playlists/{kSundayMorning}/items");
                Assert.Contains("http://media.example/Night Drive.flac", items);
            }
        }

        [Fact]
        public void AddingToAnEndpointThatIsGoneReportsFailure()
        {
            // This endpoint id is never registered and no playlist is given, so only the failure
            // text can arrive.
            iStore.Dispatch(new AddToSingleAction("gone.example", null, new[] { Track("Night Drive") }, "added", "failed"));

            Assert.True(iNotices.TryTake(out var notice, TimeSpan.FromSeconds(10)));
            Assert.Equal("failed", notice);
        }
    }
}
