/*
 * Builds the Qobuz streaming service, which logs in with a username and password. Create wires up
 * a credentials verifier, a masker that hides credential data, and an endpoint factory. When
 * credentials are accepted, CreateEndpoint builds a REST client from the session options and hands
 * construction to the Qobuz endpoint factory, which reports its result through callbacks. A static
 * TagManager is shared by CreateEndpoint and the nested Section classes. Those classes expose
 * browse tags and request paths. The private Localisation class adapts string-returning delegates
 * to the Qobuz localisation interface.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using ohHttpClients = CyreTro.Os.App.HttpClients;
using ohQobuz = CyreTro.Qobuz;
using ohQobuzMediaEndpoints = CyreTro.Qobuz.MediaEndpoint;
using System;
using System.Threading;
using System.Reactive;

namespace StreamingService
{
    public static class StreamingServiceQobuz
    {
        public const string kSupportedFirmware = "Davaar 29";

        public const string kServiceId = "qobuz.com";
        public const string kServiceName = "Qobuz";

        /// <summary>
        /// This app id is passed only to the credentials verifier.
        /// </summary>
        private const string kQobuzAppId = "<QOBUZ_APP_ID>";
        private const string kVerificationApi = "user/login";

        /// <summary>
        /// A single TagManager instance is read by every endpoint built here and by all the Section
        /// classes below.
        /// </summary>
        private static readonly ITagManager tagManager = new TagManager();

        /// <summary>
        /// Unlike the Deezer service, this one takes an OAuth factory and an HTTP client factory
        /// instead of a ready-made client. Endpoints and verifiers create their own HTTP clients
        /// from the factory.
        /// </summary>
        public static IOwnedStreamingService Create(
            meldaTo.ILog log,
            IWatchableThread thread,
            IMediaEndpointPlaylistManager playlistManager,
            OAuth.IOAuthFactory oauthFactory,
            ohHttpClients.IHttpClientFactory httpClientFactory, bool verboseHttpLogging,
            Func<string[], ohQobuzMediaEndpoints.ILocalisation> qobuzLocalisation,
            IObservable<IStandardRoom> observableRoom,
            ILocalisedTextProvider textProvider = null)
        {
            // These parameters tell the generic username/password service how to verify
            // credentials, how to mask them for display, and how to build an endpoint.
            var usernameAndPasswordBackedParams = new UsernamePasswordBackedStreamingServiceConstructionParams(
                kServiceId,
                new DefaultStreamingServiceStatusLocalisation(textProvider))
            {
                CredentialsVerifierFactory = () => CreateCredentialsVerifier(log, httpClientFactory),
                DSCredentialDataObfuscator = ObfuscateDSCredentialData,
                EndpointFactory = new UsernamePasswordBackedEndpointFactory(
                   (creds, subscription, ct, sc, fc) => CreateEndpoint(log, thread, httpClientFactory, qobuzLocalisation, verboseHttpLogging, creds, subscription, ct, sc, fc)),
            };

            // The playlist checker gets its own new TagManager rather than the shared static one.
            var playlistChecker = new ohQobuzMediaEndpoints.QobuzPlaylistChecker(kServiceId, new TagManager());

            // The service is built with the PlaylistSourceRequired source-selection policy, as the
            // Deezer watcher is.
            return new UsernamePasswordBackedStreamingService(
                log,
                observableRoom,
                SourceSelectionPolicies.PlaylistSourceRequired,
                usernameAndPasswordBackedParams,
                playlistManager,
                playlistChecker);
        }

        private static ICredentialsVerifier CreateCredentialsVerifier(meldaTo.ILog log, ohHttpClients.IHttpClientFactory httpClientFactory)
        {
            return new ohQobuzMediaEndpoints.QobuzCredentialsVerifier(httpClientFactory, kQobuzAppId, log);
        }

        /// <summary>
        /// Nothing is returned. The outcome reaches successCallback or failureCallback through the
        /// endpoint factory's Create.
        /// </summary>
        private static void CreateEndpoint(
            meldaTo.ILog log,
            IWatchableThread thread,
            ohHttpClients.IHttpClientFactory httpClientFactory,
            Func<string[], ohQobuzMediaEndpoints.ILocalisation> localisation,
            bool verboseHttpLogging,
            IPasswordCredentials credentials,
            ICredentialsServiceSubscription subscription,
            CancellationToken cancellationToken,
            Action<IProxyMediaEndpoint> successCallback,
            Action<Exception> failureCallback)
        {
            // Session options are parsed from the raw credential data, and their BaseUri then sets
            // the REST client's target.
            var sessionOptions = new ohQobuz.QobuzSessionOptions(credentials.Data);
            // Each endpoint gets a fresh HTTP client. Verbose request logging follows the caller's
            // flag.
            var restApi = new RestApi(sessionOptions.BaseUri, log, kServiceName, httpClientFactory.CreateClient()) { LoggingEnabled = verboseHttpLogging };

            // The authenticator uses the REST client and the subscription to sign in. Both the
            // authenticator and the factory share the same restApi instance.
            var serviceFactory = new ohQobuzMediaEndpoints.QobuzMediaEndpointFactory(
                new ohQobuzMediaEndpoints.QobuzCredentialsServiceAuthenticator(thread, restApi, subscription),
                tagManager,
                thread,
                localisation,
                log,
                restApi,
                sessionOptions
            );

            // The cancellation token and both callbacks are passed through unchanged.
            serviceFactory.Create(cancellationToken, successCallback, failureCallback);
        }

        /// <summary>
        /// Any non-empty value is replaced with eight asterisks, so its length is hidden. For
        /// example, "secret" becomes "********", while null and "" are returned unchanged.
        /// </summary>
        private static string ObfuscateDSCredentialData(string data)
        {
            return string.IsNullOrEmpty(data) ? data : "********";
        }

        /// <summary>
        /// Every property calls its delegate on each read instead of caching the result, so it
        /// returns whatever text the delegate produces at that moment.
        /// </summary>
        private class Localisation : ohQobuzMediaEndpoints.ILocalisation
        {
            private readonly Func<string> artistTab;
            private readonly Func<string> albumTab;
            private readonly Func<string> playlistTab;
            private readonly Func<string> trackTab;
            private readonly Func<string> favourites;

            /// <summary>
            /// These fields back the Favourite* properties: myArtists feeds FavouriteArtists, and
            /// so on.
            /// </summary>
            private readonly Func<string> myArtists;
            private readonly Func<string> myAlbums;
            private readonly Func<string> myPlaylists;
            private readonly Func<string> myTracks;
            private readonly Func<string> purchased;
            private readonly Func<string> purchasedAlbums;
            private readonly Func<string> purchasedTracks;
            private readonly Func<string> userPlaylists;
            private readonly Func<string> discoverTab;
            private readonly Func<string> myQobuzTab;
            private readonly Func<string> genreTab;
            private readonly Func<string> newReleases;
            private readonly Func<string> qobuzPlaylists;
            private readonly Func<string> mostStreamed;
            private readonly Func<string> bestSellers;
            private readonly Func<string> qobuzPicks;
            private readonly Func<string> pressAwards;
            private readonly Func<string> trending;
            private readonly Func<string> topAlbums;
            private readonly Func<string> topTracks;
            private readonly Func<string> latestRelease;
            private readonly Func<string> albums;
            private readonly Func<string> appearsOn;
            private readonly Func<string> artistSuggestions;

            /// <summary>
            /// The parameter order differs from the field order. For example, favourites comes
            /// sixteenth, after genreTab. Because every parameter is a Func&lt;string&gt;, swapped
            /// arguments still compile, so callers must follow this exact order.
            /// </summary>
            public Localisation(
                Func<string> artistTab,
                Func<string> albumTab,
                Func<string> playlistTab,
                Func<string> trackTab,
                Func<string> myArtists,
                Func<string> myAlbums,
                Func<string> myPlaylists,
                Func<string> myTracks,
                Func<string> purchased,
                Func<string> purchasedAlbums,
                Func<string> purchasedTracks,
                Func<string> userPlaylists,
                Func<string> discoverTab,
                Func<string> myQobuzTab,
                Func<string> genreTab,
                Func<string> favourites,
                Func<string> newReleases,
                Func<string> qobuzPlaylists,
                Func<string> mostStreamed,
                Func<string> bestSellers,
                Func<string> qobuzPicks,
                Func<string> pressAwards,
                Func<string> trending,
                Func<string> topAlbums,
                Func<string> topTracks,
                Func<string> latestRelease,
                Func<string> albums,
                Func<string> appearsOn,
                Func<string> artistSuggestions
                )
            {
                this.artistTab = artistTab;
                this.albumTab = albumTab;
                this.playlistTab = playlistTab;
                this.trackTab = trackTab;

                this.myArtists = myArtists;
                this.myAlbums = myAlbums;
                this.myPlaylists = myPlaylists;
                this.myTracks = myTracks;
                this.purchasedAlbums = purchasedAlbums;
                this.purchasedTracks = purchasedTracks;
                this.userPlaylists = userPlaylists;

                this.discoverTab = discoverTab;
                this.purchased = purchased;
                this.newReleases = newReleases;
                this.qobuzPlaylists = qobuzPlaylists;
                this.mostStreamed = mostStreamed;
                this.bestSellers = bestSellers;
                this.qobuzPicks = qobuzPicks;
                this.pressAwards = pressAwards;

                this.myQobuzTab = myQobuzTab;
                this.genreTab = genreTab;
                this.favourites = favourites;
                this.trending = trending;
                this.topAlbums = topAlbums;
                this.topTracks = topTracks;

                this.latestRelease = latestRelease;
                this.albums = albums;
                this.appearsOn = appearsOn;
                this.artistSuggestions = artistSuggestions;
            }

            public string ArtistTab { get { return artistTab(); } }

            public string AlbumTab { get { return albumTab(); } }

            public string PlaylistTab { get { return playlistTab(); } }

            public string TrackTab { get { return trackTab(); } }

            /// <summary>
            /// The property name and the field name differ here. FavouriteArtists reads myArtists,
            /// and the next three follow the same pairing.
            /// </summary>
            public string FavouriteArtists { get { return myArtists(); } }

            public string FavouriteAlbums { get { return myAlbums(); } }

            public string FavouritePlaylists { get { return myPlaylists(); } }

            public string FavouriteTracks { get { return myTracks(); } }

            public string PurchasedAlbums { get { return purchasedAlbums(); } }

            public string PurchasedTracks { get { return purchasedTracks(); } }

            public string UserPlaylists { get { return userPlaylists(); } }

            public string DiscoverTab { get { return discoverTab(); } }

            public string Purchased { get { return purchased(); } }

            public string MyQobuzTab { get { return myQobuzTab(); } }

            public string NewReleases { get { return newReleases(); } }

            public string QobuzPlaylists { get { return qobuzPlaylists(); } }

            public string MostStreamed { get { return mostStreamed(); } }

            public string BestSellers { get { return bestSellers(); } }

            public string QobuzPicks { get { return qobuzPicks(); } }

            public string PressAwards { get { return pressAwards(); } }

            public string GenreTab { get { return genreTab(); } }

            public string Favourites { get { return favourites(); } }

            public string Trending { get { return trending(); } }

            public string TopAlbums { get { return topAlbums(); } }

            public string TopTracks { get { return topTracks(); } }

            public string LatestRelease { get { return latestRelease(); } }

            public string Albums { get { return albums(); } }

            public string AppearsOn { get { return appearsOn(); } }

            public string ArtistSuggestions { get { return artistSuggestions(); } }
        }

        /// <summary>
        /// Each Section class exposes one browse tag from the shared static tagManager. Some of
        /// them also give the request path used for that section.
        /// </summary>
        public static class GenresSection
        {
            public static ITag Tag { get { return tagManager.Browse.Genres; } }
        }

        public static class MyQobuzSection
        {
            public static ITag Tag { get { return tagManager.Browse.UserContent; } }
        }

        /// <summary>
        /// RequestPath is a public static field that can be written, unlike the get-only Tag
        /// property.
        /// </summary>
        public static class NewReleasesSection
        {
            public static ITag Tag { get { return tagManager.Browse.New; } }
            public static string RequestPath = "new-releases-full";
        }

        public static class QobuzPlaylistsSection
        {
            public static ITag Tag { get { return tagManager.Browse.Playlists; } }
            public static string RequestPath = "editor-picks";
        }

        public static class MostStreamedSection
        {
            public static ITag Tag { get { return tagManager.Browse.Popular; } }
            public static string RequestPath = "most-streamed";
        }

        public static class BestSellersSection
        {
            public static ITag Tag { get { return tagManager.Browse.BestSellers; } }
            public static string RequestPath = "best-sellers";
        }

        public static class QobuzPicksSection
        {
            public static ITag Tag { get { return tagManager.Browse.EditorPicks; } }
            public static string RequestPath = "editor-picks";
        }

        public static class PressAwardsSection
        {
            public static ITag Tag { get { return tagManager.Browse.Press; } }
            public static string RequestPath = "press-awards";
        }
    }
}
