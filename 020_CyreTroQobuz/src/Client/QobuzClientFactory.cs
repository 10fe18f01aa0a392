/*
 * Builds one client for each area of the service over a single shared session, so a caller needs
 * only the factory. All eight clients are created eagerly in the constructor and hold the same
 * session object. The factory keeps its own reference to the session only so that it can dispose
 * it.
 */
using System;

using CyreTro.Qobuz.Clients;

namespace CyreTro.Qobuz.Client
{
    /// <summary>
    /// The service's clients, all over one session; disposing the factory disposes the session.
    /// </summary>
    public interface IQobuzClientFactory : IDisposable
    {
        IQobuzAlbumClient AlbumClient { get; }
        IQobuzArtistClient ArtistClient { get; }
        IQobuzFavouriteClient FavouriteClient { get; }
        IQobuzGenreClient GenreClient { get; }
        IQobuzMostPopularClient MostPopularClient { get; }
        IQobuzPlaylistClient PlaylistClient { get; }
        IQobuzPurchaseClient PurchaseClient { get; }
        IQobuzTrackClient TrackClient { get; }
    }

    public class QobuzClientFactory : IQobuzClientFactory
    {
        private readonly QobuzSession iSession;

        /// <summary>
        /// Takes ownership of aSession. Every client below receives this same instance, so sign-in
        /// state and anything else the session holds is common to all of them.
        /// </summary>
        public QobuzClientFactory(QobuzSession aSession)
        {
            iSession = aSession;
            AlbumClient = new QobuzAlbumClient(aSession);
            ArtistClient = new QobuzArtistClient(aSession);
            FavouriteClient = new QobuzFavouriteClient(aSession);
            GenreClient = new QobuzGenreClient(aSession);
            MostPopularClient = new QobuzMostPopularClient(aSession);
            PlaylistClient = new QobuzPlaylistClient(aSession);
            PurchaseClient = new QobuzPurchaseClient(aSession);
            TrackClient = new QobuzTrackClient(aSession);
        }

        public IQobuzAlbumClient AlbumClient { get; }
        public IQobuzArtistClient ArtistClient { get; }
        public IQobuzFavouriteClient FavouriteClient { get; }
        public IQobuzGenreClient GenreClient { get; }
        public IQobuzMostPopularClient MostPopularClient { get; }
        public IQobuzPlaylistClient PlaylistClient { get; }
        public IQobuzPurchaseClient PurchaseClient { get; }
        public IQobuzTrackClient TrackClient { get; }

        public void Dispose()
        {
            // Only the session is disposed. The clients are not disposed one by one, and after
            // this call each of them still refers to the disposed session.
            iSession.Dispose();
        }
    }
}
