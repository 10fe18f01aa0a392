/*
 * Builds the Deezer streaming service on the Airable backend, logging in through OAuth. Create
 * makes one Airable client and shares it between the service and the endpoint factory. It also
 * attaches a capability watcher that limits the service to devices with the Deezer attributes, and
 * forwards logout notifications to the caller. When the service asks for an endpoint,
 * CreateEndpoint builds an Airable media endpoint with Deezer-specific datum and playlist
 * factories. It reports success or failure by scheduling the matching callback on the watchable
 * thread.
 */
using Airable;
using Airable.V2.Deezer;
using CyreTro.Os.App;
using System;
using System.Reactive;
using System.Threading;
using CyreTro.MediaEndpoint.Support;
using Airable.MediaEndpoint;
using Airable.MediaEndpoint.V2.Deezer;
using System.Threading.Tasks;

namespace StreamingService
{
    public static class StreamingServiceDeezer
    {
        public const string kSupportedFirmware = "Davaar 110";

        public const string kServiceId = "deezer.com";
        public const string kServiceName = "Deezer";

        /// <summary>
        /// This is the identifier on the Airable side, which differs from kServiceId. It is passed
        /// separately to the service.
        /// </summary>
        private const string kAirableServiceId = "deezer";
        private const string kOAuthReturnUrl = "https://www.vendor.example/signin-oidc";

        public const string kSubscribeLink = "https://dzr.fm/airable";

        /// <summary>
        /// Returns the fully wired service. The text provider is optional and goes only to the
        /// default status localisation.
        /// </summary>
        public static IOwnedStreamingService Create(
            meldaTo.ILog log,
            IWatchableThread thread,
            AirableHttpClient airableHttpClient,
            IMediaEndpointPlaylistManager playlistManager,
            bool verboseHttpLogging,
            Action<string> onServiceLoggedOut,
            IObservable<IStandardRoom> observableRoom,
            ILocalisedTextProvider textProvider = null)
        {
            // A single client instance is captured both by the endpoint factory lambda and by the
            // service itself.
            var deezerClient = Deezer.CreateClient(log, kOAuthReturnUrl, airableHttpClient);

            var deviceCapabilityWatcher = new DeezerDeviceCapabilityWatcher(log, observableRoom, SourceSelectionPolicies.PlaylistSourceRequired);

            var oauthBackedParams = new Airable.AirableBackedStreamingServiceConstructionParams(
                kServiceId,
                new DefaultStreamingServiceStatusLocalisation(textProvider))
            {
                ServiceLoginMethod = EPreferredLoginMethod.OAuth,
                OAuthBackedEndpointFactory = new OAuthBackedEndpointFactory(
                    (unauthorisedCreds, _, ct, sc, fc) => CreateEndpoint(log, thread, deezerClient, verboseHttpLogging, ct, sc, fc)),
                OnSuccessfulLogout = u =>
                {
                    // The service id passed in is forwarded unchanged. The returned completed task
                    // makes the callback synchronous from the caller's point of view.
                    onServiceLoggedOut(u);
                    return Task.CompletedTask;
                }
            };

            return new Airable.AirableOAuthBackedStreamingService(
                kServiceId,
                kAirableServiceId,
                log,
                thread,
                playlistManager,
                oauthBackedParams,
                deezerClient,
                deviceCapabilityWatcher
            );
        }


        /// <summary>
        /// Any exception thrown while building the endpoint is caught and passed to
        /// failureCallback. Success and failure both reach their callbacks through thread.Schedule,
        /// never inline.
        /// </summary>
        private static void CreateEndpoint(
            meldaTo.ILog log,
            IWatchableThread thread,
            IAirableClient airableClient,
            bool verboseHttpLogging,
            CancellationToken cancellationToken,
            Action<IProxyMediaEndpoint> successCallback,
            Action<Exception> failureCallback)
        {
            try
            {
                // The lambda's first two arguments are swapped before they are passed to the
                // DeezerMediaDatumFactory constructor.
                var datumFactoryFactory = new DatumFactoryFactory(
                    (tm, di, bts, dcp) => new DeezerMediaDatumFactory(di, tm, bts, dcp));

                var playlistManagerFactory = new PlaylistManagerFactory(
                    (c, tm) => new DeezerPlaylistManager(c, tm));

                var endpoint = new AirableMediaEndpoint(
                    log,
                    kServiceId,
                    kServiceName,
                    airableClient,
                    thread,
                    datumFactoryFactory,
                    playlistManagerFactory,
                    EAirableEndpointOptions.RssFeedBrowseSectionAsPageable);

                // The callback is scheduled rather than called directly, so it runs on the
                // watchable thread after this method returns.
                thread.Schedule(() => successCallback(endpoint));
            }
            catch (Exception e)
            {
                // A failure is delivered the same way, so callers see both outcomes on the same
                // thread.
                thread.Schedule(() => failureCallback(e));
            }
        }
    }
}
