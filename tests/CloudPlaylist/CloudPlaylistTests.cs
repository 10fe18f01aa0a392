using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.CloudPlaylist.Clients;
using CyreTro.CloudPlaylist.MediaEndpoint;
using CyreTro.CloudPlaylist.Models;
using CyreTro.CloudPlaylist.Sessions;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using meldaTo;
using Servers;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.CloudPlaylist
{
    /// <summary>The cloud playlist endpoint as the app creates it (bearer token on its HTTP client), against the stand-in.</summary>
    public class CloudPlaylistTests : IDisposable
    {
        private static readonly TimeSpan kTimeout = TimeSpan.FromSeconds(10);
        private readonly CloudPlaylistServer server = new CloudPlaylistServer();
        private readonly TestThread thread = new TestThread();
        private readonly TagManager tags = new TagManager();
        private readonly CloudPlaylistMediaEndpoint endpoint;
        private readonly IMediaEndpointSession session;
        private readonly RestApi restApi;

        public CloudPlaylistTests()
        {
            var options = new CloudPlaylistSessionOptions { BaseUri = server.BaseUri.ToString() };
            var httpClient = new HttpClient();
            // This is the same token as the access token given to the factory, and requests sent
            // through RestApi carry it as a bearer header.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "token-1");
            restApi = new RestApi(options.BaseUri, new Log(), "CloudPlaylists", httpClient);
            var created = new TaskCompletionSource<ICloudPlaylistMediaEndpoint>();
            // The factory reports through callbacks, so the TaskCompletionSource turns them into a
            // task that Wait can block on, and a failure surfaces as the task's exception.
            new CloudPlaylistMediaEndpointFactory(new CloudPlaylistAccessToken(() => { }, "token-1"), tags, thread, locale => new Localisation("Playlists"), new Log(), restApi, options)
                .Create(CancellationToken.None, created.SetResult, created.SetException);
            endpoint = (CloudPlaylistMediaEndpoint)Wait(created.Task);
            var opened = new TaskCompletionSource<IMediaEndpointSession>();
            endpoint.CreateSession("cloud", opened.SetResult, new[] { "en" });
            session = Wait(opened.Task);
        }

        [Fact]
        public void TheTabListsTheUsersPlaylists()
        {
            var tabs = new List<string>();
            endpoint.FetchTabs(tabs.AddRange, "en");

            // A tab arrives as one comma-separated string holding its title and then the id of the
            // playlist tag.
            var tab = Assert.Single(tabs).Split(',');
            var playlist = Assert.Single(Read(done => session.List(tags.Playlist.Playlist, done)));

            Assert.Equal("Playlists", tab[0]);
            Assert.Equal(tags.Playlist.Playlist.Id.ToString(), tab[1]);
            Assert.Equal("Sunday Morning", playlist[tags.Playlist.Title].Value);
            Assert.Equal("2", playlist[tags.Playlist.Tracks].Value);
        }

        [Fact]
        public void UserBuildsAPlaylistAndBrowsesIt()
        {
            var created = Wait(endpoint.CreatePlaylist(Named("Road Trip")));
            Assert.True(created.Success);
            var added = Wait(endpoint.AddItemsToPlaylist(created.Response, new[] { Track("One"), Track("Two") }));
            Assert.True(added.Success);
            var playlist = added.Response;

            // Moving the first item to position 1 turns One, Two into Two, One, and removing the
            // new first item then leaves One alone.
            Assert.True(Wait(endpoint.MovePlaylistItems(playlist, new[] { Browse(playlist)[0] }, 1)).Success);
            Assert.Equal(new[] { "Two", "One" }, Titles(Browse(playlist)));
            Assert.True(Wait(endpoint.RemoveItemsFromPlaylist(playlist, new[] { Browse(playlist)[0] })).Success);

            var track = Assert.Single(Browse(playlist));
            Assert.Equal("One", track[tags.Audio.Title].Value);
            Assert.Equal("http://media.example/One.flac", track[tags.Audio.Uri].Value);
            // The listing reflects the edits, with the track count read back as the string 1.
            Assert.Contains(List(), p => p[tags.Playlist.Title].Value == "Road Trip" && p[tags.Playlist.Tracks].Value == "1");
        }

        [Fact]
        public void AnEditOnAPlaylistChangedElsewhereIsRefused()
        {
            // This datum is taken before the rename, so it carries the playlist as it was before
            // the change.
            var stale = Assert.Single(List());
            Assert.True(Wait(endpoint.ModifyPlaylistMetadata(Assert.Single(List()), Named("Sunday Best"))).Success);

            // The removal goes through the stale datum after the rename, so it is refused and both
            // tracks stay.
            var removed = Wait(endpoint.RemoveItemsFromPlaylist(stale, new[] { Browse(stale)[0] }));

            Assert.False(removed.Success);
            Assert.Equal(new[] { "Slow Tide", "Lanterns" }, Titles(Browse(stale)));
        }

        // A page read after the playlist changed is of another version than the snapshot's: it is reported as a
        // modification, not delivered.
        [Fact]
        public void APageReadAfterThePlaylistChangedIsReportedModified()
        {
            var playlist = Assert.Single(List());
            // The version read from the listing is the only one the predicate passed below
            // accepts.
            var version = new Guid(playlist[tags.Playlist.Version].Value);
            var client = new CloudPlaylistClient(new CloudPlaylistSession(restApi, new CloudPlaylistAccessToken(() => { }, "token-1")), new Log());
            var snapshot = Wait(client.GetPlaylistWindowItemsOnly(new Guid(playlist[tags.Playlist.Playlist].Value), EGroupedPlayableItemFormat.ItemsOnly, CancellationToken.None, v => v == version));
            Func<string> read = () =>
            {
                var result = new TaskCompletionSource<string>();
                // Read ends in one of three ways, and each settles the task: a page, an error, or
                // a report that the playlist has been modified.
                snapshot.Read(0, snapshot.Total, CancellationToken.None, f => result.TrySetResult("page"), e => result.TrySetException(e), () => result.TrySetResult("modified"));
                return Wait(result.Task);
            };

            Assert.Equal("page", read());
            // Adding a track changes the playlist, so the same read of the same snapshot now
            // reports modified instead of delivering the page.
            Assert.True(Wait(endpoint.AddItemsToPlaylist(playlist, new[] { Track("New") })).Success);
            Assert.Equal("modified", read());
        }

        [Fact]
        public void RenamingToAnEmptyNameIsRefused()
        {
            var renamed = Wait(endpoint.ModifyPlaylistMetadata(Assert.Single(List()), Named("")));

            Assert.False(renamed.Success);
            Assert.Equal("Sunday Morning", Assert.Single(List())[tags.Playlist.Title].Value);
        }

        [Fact]
        public void CreatingAPlaylistWithoutANameAddsNone()
        {
            var created = endpoint.CreatePlaylist(Named(""));

            // Waiting on the handle instead of calling Wait lets the test accept a faulted task as
            // well as an unsuccessful result, and in either case the list keeps its single
            // playlist.
            Assert.True(((IAsyncResult)created).AsyncWaitHandle.WaitOne(kTimeout));
            Assert.False(created.Status == TaskStatus.RanToCompletion && created.Result.Success);
            Assert.Single(List());
        }

        [Fact]
        public void DeletedPlaylistLeavesTheList()
        {
            Assert.True(Wait(endpoint.DeletePlaylist(Assert.Single(List()))));

            Assert.Empty(List());
        }

        [Fact]
        public void AddToPlaylistOffersTheUsersPlaylists()
        {
            var offered = Assert.Single(Wait(endpoint.GetAvailablePlaylists(Track("New"), CancellationToken.None)));

            Assert.Equal("Sunday Morning", offered[tags.Playlist.Title].Value);
        }

        [Fact]
        public void CheckerAcceptsTheEndpointsTracksAndPlaylists()
        {
            var checker = new CloudPlaylistPlaylistChecker(tags);
            var playlist = Assert.Single(List());
            var track = Browse(playlist)[0];

            // A track browsed from a playlist is removable and the playlist itself is deletable,
            // but a track is not taken for a deletable playlist.
            Assert.True(checker.CanItemBeRemovedFromPlaylist(track));
            Assert.True(checker.IsPlaylistThatCanBeDeleted(playlist));
            Assert.False(checker.IsPlaylistThatCanBeDeleted(track));
        }

        private MediaMetadata Named(string name)
        {
            var metadata = new MediaMetadata();
            metadata.Add(tags.Playlist.Title, name);
            return metadata;
        }

        private MediaMetadata Track(string title)
        {
            var metadata = new MediaMetadata();
            metadata.Add(tags.Audio.Title, title);
            // The URI is built from the title, so Track("One") gives a URI ending in One.flac,
            // which the browse test checks.
            metadata.Add(tags.Audio.Uri, $"http://media.example/{title}.flac");
            return metadata;
        }

        private List<string> Titles(IEnumerable<IMediaDatum> tracks) => tracks.Select(t => t[tags.Audio.Title].Value).ToList();

        private List<IMediaDatum> List() => Read(done => session.List(tags.Playlist.Playlist, done));

        private List<IMediaDatum> Browse(IMediaDatum playlist) => Read(done => session.Browse(playlist, done));

        private List<IMediaDatum> Read(Action<Action> request) => Wait(SessionReads.Read(thread, session, request));

        private static T Wait<T>(Task<T> task)
        {
            // A task that has not finished within ten seconds fails the test with "timed out", and
            // a faulted task throws its AggregateException from Result.
            Assert.True(task.Wait(kTimeout), "timed out");
            return task.Result;
        }

        public void Dispose()
        {
            thread.Execute(() => { session.Dispose(); endpoint.Dispose(); });
            thread.Dispose();
            server.Dispose();
        }
    }
}
