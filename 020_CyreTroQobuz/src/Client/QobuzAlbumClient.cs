/*
 * Exposes album calls built on the QobuzClient base: featured albums for a slug, one album by id,
 * an album's tracks, and an album search. Three of them pass GetSnapshot a function that builds
 * the request, plus a selector that picks the page of items out of the decoded response. GetAlbum
 * instead calls ExecuteRequest directly and unwraps its Data.
 */
using System;
using System.Threading;

using CyreTro.Qobuz.Clients;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using System.Threading.Tasks;

namespace CyreTro.Qobuz.Client
{
    internal class QobuzAlbumClient : QobuzClient, IQobuzAlbumClient
    {
        public QobuzAlbumClient(QobuzSession aQobuzSession)
            : base(aQobuzSession)
        {

        }

        public Task<ISnapshot<IAlbum>> GetFeaturedAlbums(String slug, CancellationToken cancellationToken)
        {
            return GetSnapshot<FeaturedAlbumsResponse, Album, IAlbum>(() =>
            {
                return requestFactory.GetFeaturedAlbums(slug);
            }, response => (response.Albums), cancellationToken);
        }

        public Task<IAlbum> GetAlbum(String albumId, CancellationToken cancellationToken)
        {
            var lRequest = RestRequest.Get()
                    .WithUrl("album/get")
                    .AddQueryString("album_id", albumId);

            // ExecuteSynchronously runs the unwrap on the completing thread. NotOnCanceled and the
            // token make the returned task cancel rather than run the lambda. If the request
            // faulted, task.Result throws and the fault surfaces wrapped in an AggregateException.
            return ExecuteRequest<Album>(lRequest, cancellationToken).ContinueWith<IAlbum>((task) =>
                {
                    return task.Result.Data;
                }, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<ISnapshot<ITrack>> GetAlbumTracks(String albumId, CancellationToken cancellationToken)
        {
            return GetSnapshot<AlbumTracklistResponse, Track, ITrack>(() =>
            {
                return requestFactory.GetAlbumTracks(albumId);
            }, response => (response.Tracks), cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> SearchAlbums(String query, CancellationToken cancellationToken)
        {
            // Unlike the other calls, the request is built inline rather than taken from
            // requestFactory. type=albums narrows the search, and only the Albums fragment of
            // SearchResult is read.
            return GetSnapshot<SearchResult, Album, IAlbum>(() =>
            {
                return RestRequest.Get()
                .WithUrl("catalog/search")
                .AddQueryString("query", query)
                .AddQueryString("type", "albums");

            }, aSearchResult => aSearchResult.Albums, cancellationToken);
        }
    }
}
