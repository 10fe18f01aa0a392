/*
 * Wires one OAuth-based streaming service into the host. GetOAuthHandler builds the login handler
 * from the authorisation REST endpoint and the fixed client constants. Create assembles an
 * OAuthBackedStreamingService from construction parameters whose endpoint factory defers to
 * CreateEndpoint. It adds a playlist checker and a source-selection policy that requires a
 * playlist source. Each time the service has credentials and needs an endpoint, CreateEndpoint
 * starts a session against the API base URI with the credential's token. The result is reported
 * asynchronously through the success or failure callback. The nested Localisation class adapts a
 * set of string factories to ILocalisation.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.Tidal;
using CyreTro.Tidal.MediaEndpoint;
using StreamingService.OAuth;
using System;
using System.Threading;

namespace StreamingService
{
    public static class StreamingServiceTidal
    {
        /// <summary>
        /// Independent of Create. It builds a fresh REST client against the default authorisation
        /// base URI, not the per-session API URI that CreateEndpoint uses.
        /// </summary>
        public static IOAuthLoginHandler GetOAuthHandler(IHttpClientFactory httpClientFactory, meldaTo.ILog log)
        {
            // Each call asks the factory for a new HTTP client, so handlers do not share a client
            // instance.
            var restApi = new RestApi(TidalSessionOptions.kDefaultAuthBaseUri, log, kServiceName, httpClientFactory.CreateClient());

            // The client id, secret, scope and redirect constants are passed in as they stand. The
            // handler receives them only through these options.
            var opts = new TidalOAuthHandler.Options(kOAuthClientId, kOAuthClientSecret, kOAuthScope, kOAuthLoginRedirect);

            return new TidalOAuthHandler(restApi, opts);
        }

        public static IOwnedStreamingService Create(meldaTo.ILog log, IWatchableThread thread, IMediaEndpointPlaylistManager playlistManager, StreamingService.OAuth.IOAuthFactory oauthFactory, IHttpClientFactory httpClientFactory, bool verboseHttpLogging, Func<string[], ILocalisation> tidalLocalisation, System.IObservable<IStandardRoom> observableRoom, ILocalisedTextProvider textProvider = null, bool tabBasedNavigationStructure = false)
        {
            // kServiceId identifies the service both here and in the playlist checker, so the two
            // must agree. The default status localisation falls back to built-in English text when
            // textProvider is null.
            var p = new OAuthBackedStreamingServiceConstructionParams(kServiceId, new DefaultStreamingServiceStatusLocalisation(textProvider))
            {
                EndpointFactory = new OAuthBackedEndpointFactory((c, s, ct, sc, fc) =>
                {
                    // The lambda receives credentials, subscription, cancellation token and
                    // success/failure callbacks from the OAuth-backed service. It captures log,
                    // thread, client factory, localisation and the two flags from Create, so every
                    // endpoint built later uses these values.
                    CreateEndpoint(log, thread, httpClientFactory, tidalLocalisation, verboseHttpLogging, c, s, ct, sc, fc, tabBasedNavigationStructure);
                })
            };

            // Checks playlists for this service id and is given its own TagManager, separate from
            // the ones created per endpoint.
            var playlistChecker = new TidalPlaylistChecker(kServiceId, new TagManager());

            // PlaylistSourceRequired is wrapped as the source-selection policy, so the service
            // depends on the room having a playlist source.
            return new StreamingService.OAuthBackedStreamingService(log, oauthFactory, observableRoom, new SourceSelectionPolicyDelegate(SourceSelectionPolicies.PlaylistSourceRequired), p, playlistManager, playlistChecker);
        }

        static void CreateEndpoint(meldaTo.ILog log, IWatchableThread thread, IHttpClientFactory httpClientFactory, Func<string[], ILocalisation> tidalLocalisation, bool verboseHttpLogging, IOAuthCredentials credentials, IOAuthCredentialsSubscription subscription, CancellationToken cancellationToken, Action<IProxyMediaEndpoint> successCallback, Action<Exception> failureCallback, bool tabBasedNavigationStructure = false)
        {
            // A new GUID is generated on every call, so each endpoint session gets a distinct
            // value. The access token comes from the credentials' TokenId at the time the endpoint
            // is created.
            var opts = new TidalSessionOptions(ETidalApi.V1, Guid.NewGuid().ToString(), credentials.TokenId, tabBasedNavigationStructure);

            // The REST client targets the session's BaseUri, which comes from the options built
            // above, and gets a new HTTP client per endpoint.
            var restApi = new RestApi(opts.BaseUri, log, kServiceName, httpClientFactory.CreateClient());

            // Verbose HTTP logging is applied per REST client, so changing the flag affects only
            // endpoints created afterwards.
            restApi.LoggingEnabled = verboseHttpLogging;

            // The authenticator is tied to the credential subscription passed in. Creation is
            // asynchronous: the outcome arrives through successCallback or failureCallback, and
            // cancellationToken can abort it.
            new TidalMediaEndpointFactory(new TidalOAuthAuthenticator(restApi, subscription), new TagManager(), thread, tidalLocalisation, log, restApi, opts).Create(cancellationToken, successCallback, failureCallback);
        }

        public const string kSupportedFirmware = "Davaar 80";

        /// <summary>
        /// Passed as the service id in Create and to the playlist checker.
        /// </summary>
        public const string kServiceId = "tidalhifi.com";
        public const string kServiceName = "TIDAL";

        /// <summary>
        /// Used only by GetOAuthHandler, through TidalOAuthHandler.Options.
        /// </summary>
        const string kOAuthClientId = "YOUR_TIDAL_CLIENT_ID";
        const string kOAuthClientSecret = "";
        const string kOAuthScope = "r_usr+w_usr";
        const string kOAuthLoginRedirect = "https://signin.example/signin-oidc";

        /// <summary>
        /// Adapts ILocalisation to a set of Func&lt;string&gt; delegates, one per label. Each
        /// property invokes its delegate on every read, so the text is produced at the time of
        /// reading rather than fixed at construction.
        /// </summary>
        class Localisation : ILocalisation
        {
            /// <summary>
            /// Each argument is stored as given. A null delegate is accepted here and fails with
            /// NullReferenceException only when its property is read.
            /// </summary>
            public Localisation(
                Func<string> artistTab,
                Func<string> albumTab,
                Func<string> moodsTab,
                Func<string> playlistsTab,
                Func<string> trackTab,
                Func<string> myArtists,
                Func<string> myAlbums,
                Func<string> myPlaylists,
                Func<string> myTracks,
                Func<string> userPlaylists,
                Func<string> newAlbums,
                Func<string> newPlaylists,
                Func<string> newTracks,
                Func<string> recommendedAlbums,
                Func<string> recommendedPlaylists,
                Func<string> recommendedTracks,
                Func<string> topAlbums,
                Func<string> topTracks,
                Func<string> exclusivePlaylists,
                Func<string> whatsNewTab,
                Func<string> tidalRisingTab,
                Func<string> genreTab,
                Func<string> myMixes,
                Func<string> localAlbums,
                Func<string> localPlaylists,
                Func<string> localTracks,
                Func<string> tidalRisingAlbums,
                Func<string> tidalRisingPlaylists,
                Func<string> tidalRisingTracks,
                Func<string> myTidalTab,
                Func<string> albums,
                Func<string> epsAndSingles,
                Func<string> appearsOn,
                Func<string> similar,
                Func<string> related,
                Func<string> influencers
            )
            {
                this.artistTab = artistTab;
                this.albumTab = albumTab;
                this.moodsTab = moodsTab;
                this.playlistsTab = playlistsTab;
                this.trackTab = trackTab;
                this.myArtists = myArtists;
                this.myAlbums = myAlbums;
                this.myPlaylists = myPlaylists;
                this.myTracks = myTracks;
                this.userPlaylists = userPlaylists;
                this.newAlbums = newAlbums;
                this.newPlaylists = newPlaylists;
                this.newTracks = newTracks;
                this.recommendedAlbums = recommendedAlbums;
                this.recommendedPlaylists = recommendedPlaylists;
                this.recommendedTracks = recommendedTracks;
                this.topAlbums = topAlbums;
                this.topTracks = topTracks;
                this.exclusivePlaylists = exclusivePlaylists;
                this.whatsNewTab = whatsNewTab;
                this.tidalRisingTab = tidalRisingTab;
                this.genreTab = genreTab;
                this.localAlbums = localAlbums;
                this.localPlaylists = localPlaylists;
                this.localTracks = localTracks;
                // The myMixes parameter is stored in myMixesTab and exposed as MyMixes.
                this.myMixesTab = myMixes;
                this.myTidalTab = myTidalTab;
                this.albums = albums;
                this.epsAndSingles = epsAndSingles;
                this.appearsOn = appearsOn;
                this.similar = similar;
                this.related = related;
                this.influencers = influencers;
                this.tidalRisingAlbums = tidalRisingAlbums;
                this.tidalRisingPlaylists = tidalRisingPlaylists;
                this.tidalRisingTracks = tidalRisingTracks;
            }

            public string ArtistTab => artistTab.Invoke();
            public string AlbumTab => albumTab.Invoke();
            public string MoodsTab => moodsTab.Invoke();
            public string PlaylistsTab => playlistsTab.Invoke();
            public string TrackTab => trackTab.Invoke();
            /// <summary>
            /// The my* delegates back the Favourite* properties: myArtists, myAlbums, myPlaylists
            /// and myTracks map to FavouriteArtists, FavouriteAlbums, FavouritePlaylists and
            /// FavouriteTracks.
            /// </summary>
            public string FavouriteArtists => myArtists.Invoke();
            public string FavouriteAlbums => myAlbums.Invoke();
            public string FavouritePlaylists => myPlaylists.Invoke();
            public string FavouriteTracks => myTracks.Invoke();
            public string UserPlaylists => userPlaylists.Invoke();
            public string NewAlbums => newAlbums.Invoke();
            public string NewPlaylists => newPlaylists.Invoke();
            public string NewTracks => newTracks.Invoke();
            public string RecommendedAlbums => recommendedAlbums.Invoke();
            public string RecommendedPlaylists => recommendedPlaylists.Invoke();
            public string RecommendedTracks => recommendedTracks.Invoke();
            public string TopAlbums => topAlbums.Invoke();
            public string TopTracks => topTracks.Invoke();
            public string ExclusivePlaylists => exclusivePlaylists.Invoke();
            public string WhatsNewTab => whatsNewTab.Invoke();
            public string TidalRisingTab => tidalRisingTab.Invoke();
            public string GenreTab => genreTab.Invoke();
            public string LocalAlbums => localAlbums.Invoke();
            public string LocalPlaylists => localPlaylists.Invoke();
            public string LocalTracks => localTracks.Invoke();
            public string MyMixes => myMixesTab.Invoke();
            public string MyTidalTab => myTidalTab.Invoke();
            public string Albums => albums.Invoke();
            public string EPsAndSingles => epsAndSingles.Invoke();
            public string AppearsOn => appearsOn.Invoke();
            public string Similar => similar.Invoke();
            public string Related => related.Invoke();
            public string Influencers => influencers.Invoke();
            public string TidalRisingAlbums => tidalRisingAlbums.Invoke();
            public string TidalRisingPlaylists => tidalRisingPlaylists.Invoke();
            public string TidalRisingTracks => tidalRisingTracks.Invoke();

            /// <summary>
            /// All delegates are readonly and set once in the constructor.
            /// </summary>
            readonly Func<string> artistTab;
            readonly Func<string> albumTab;
            readonly Func<string> moodsTab;
            readonly Func<string> playlistsTab;
            readonly Func<string> trackTab;
            readonly Func<string> myArtists;
            readonly Func<string> myAlbums;
            readonly Func<string> myPlaylists;
            readonly Func<string> myTracks;
            readonly Func<string> userPlaylists;
            readonly Func<string> newAlbums;
            readonly Func<string> newPlaylists;
            readonly Func<string> newTracks;
            readonly Func<string> recommendedAlbums;
            readonly Func<string> recommendedPlaylists;
            readonly Func<string> recommendedTracks;
            readonly Func<string> topAlbums;
            readonly Func<string> topTracks;
            readonly Func<string> tidalRisingAlbums;
            readonly Func<string> tidalRisingPlaylists;
            readonly Func<string> tidalRisingTracks;
            readonly Func<string> exclusivePlaylists;
            readonly Func<string> localAlbums;
            readonly Func<string> localPlaylists;
            readonly Func<string> localTracks;
            readonly Func<string> albums;
            readonly Func<string> epsAndSingles;
            readonly Func<string> appearsOn;
            readonly Func<string> similar;
            readonly Func<string> related;
            readonly Func<string> influencers;
            readonly Func<string> whatsNewTab;
            readonly Func<string> tidalRisingTab;
            readonly Func<string> genreTab;
            readonly Func<string> myMixesTab;
            readonly Func<string> myTidalTab;
        }
    }
}
