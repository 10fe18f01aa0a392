/*
 * Builds a streaming service that needs a username and password and checks them against the remote
 * API before creating media endpoints. Create registers two delegates in the construction params.
 * One creates a credentials verifier, and the other calls CreateEndpoint with the values captured
 * from Create. CreateEndpoint builds two REST clients, one for the main API and one for
 * favourites, each with its own HTTP client. It then hands them, an authenticator tied to the
 * subscription and username, and the artwork base to CalmRadioMediaEndpointFactory, which reports
 * back through the given callbacks.
 */
using System;
using System.Threading;

using meldaTo;

using CyreTro.CalmRadio;
using CyreTro.CalmRadio.MediaEndpoint;
using CyreTro.MediaEndpoint;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;

using StreamingService.OAuth;

namespace StreamingService
{
    public static class StreamingServiceCalmRadio
    {
        public const string kSupportedFirmware = "Davaar 58";

        public const string kServiceId = "calmradio.com";
        public const string kServiceName = "CalmRadio";

        /// <summary>
        /// kBaseUri serves both the credentials verifier and the main REST client, so changing it
        /// moves verification and browsing together; favourites and artwork use their own bases.
        /// </summary>
        private const string kBaseUri = "https://api.calmradio.com/";
        private const string kBaseArtworkUri = "https://arts.calmradio.com";
        private const string kBaseFavouritesUri = "https://calmradio.com/player/";

        public static IOwnedStreamingService Create(ILog log,
                                                    IWatchableThread thread,
                                                    IOAuthFactory oauthFactory,
                                                    IHttpClientFactory httpClientFactory,
                                                    bool verboseHttpLogging,
                                                    Func<string[], ILocalisation> calmRadioLocalisation,
                                                    IObservable<IStandardRoom> observableRoom,
                                                    ILocalisedTextProvider textProvider = null)
        {
            var localisation = new DefaultStreamingServiceStatusLocalisation(textProvider);

            // Both members are delegates, so a new verifier is made on every verifier request and
            // a new endpoint on every endpoint request.
            UsernamePasswordBackedStreamingServiceConstructionParams parameters =
                new UsernamePasswordBackedStreamingServiceConstructionParams(kServiceId, localisation)
                {
                    CredentialsVerifierFactory = () => CreateCredentialsVerifier(log, httpClientFactory),
                    EndpointFactory =
                        (credentials, subscription, cancellationToken, successCallback, failureCallback) =>
                            CreateEndpoint(log,
                                           thread,
                                           httpClientFactory,
                                           calmRadioLocalisation,
                                           verboseHttpLogging,
                                           credentials,
                                           subscription,
                                           cancellationToken,
                                           successCallback,
                                           failureCallback),
                };

            // The room observable and the radio source policy go to the service itself rather than
            // to the params.
            var streamingService =
                new UsernamePasswordBackedStreamingService(log,
                                                           observableRoom,
                                                           SourceSelectionPolicies.RadioSourceRequired,
                                                           parameters, null, null);

            return streamingService;
        }

        /// <summary>
        /// The verifier uses the same base address as the main REST client so credentials are
        /// checked against the API the endpoint later calls.
        /// </summary>
        private static CyreTro.MediaEndpoint.Support.ICredentialsVerifier CreateCredentialsVerifier(ILog log,
                                                                                                     IHttpClientFactory httpClientFactory)
        {
            return new CalmRadioCredentialsVerifier(httpClientFactory,
                                                    kBaseUri,
                                                    log);
        }

        /// <summary>
        /// Unlike the service's other endpoint path, there is no try/catch here: an exception while
        /// building the REST clients or the factory propagates to the caller instead of reaching
        /// failureCallback.
        /// </summary>
        public static void CreateEndpoint(ILog log,
                                          IWatchableThread thread,
                                          IHttpClientFactory httpClientFactory,
                                          Func<string[], ILocalisation> calmRadioLocalisation,
                                          bool verboseHttpLogging,
                                          IPasswordCredentials credentials,
                                          ICredentialsServiceSubscription subscription,
                                          CancellationToken cancellationToken,
                                          Action<IProxyMediaEndpoint> successCallback,
                                          Action<Exception> failureCallback)
        {
            // Each REST client gets its own HTTP client from the factory, and both follow the
            // verboseHttpLogging flag for request logging.
            var restApi = new RestApi(kBaseUri, log, kServiceName, httpClientFactory.CreateClient());
            restApi.LoggingEnabled = verboseHttpLogging;

            var restApiFavourites = new RestApi(kBaseFavouritesUri, log, kServiceName, httpClientFactory.CreateClient());
            restApiFavourites.LoggingEnabled = verboseHttpLogging;

            // Only the username is taken from the credentials for the authenticator; a fresh
            // TagManager is made per endpoint, and success or failure arrives through the
            // callbacks passed to Create.
            new CalmRadioMediaEndpointFactory(new CalmRadioCredentialsServiceAuthenticator(thread, subscription, credentials.Username),
                                              new TagManager(),
                                              thread,
                                              calmRadioLocalisation,
                                              log,
                                              restApi,
                                              restApiFavourites,
                                              kBaseArtworkUri)
                .Create(cancellationToken, successCallback, failureCallback);
        }

        private class Localisation : ILocalisation
        {
            public Localisation() { }
        }
    }
}
