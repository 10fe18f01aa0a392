/*
 * Builds the streaming service object for a radio-only catalogue that needs no user login. Create
 * wires one AirableRadioDeviceCapabilityWatcher into both the AirableRadioClientAdapter and the
 * returned AirableBackedStreamingService, so both share the same view of the room. Create also
 * registers a factory delegate in the construction params. When that delegate is invoked,
 * CreateEndpoint builds an AirableMediaEndpoint restricted to radio. The result or any
 * construction exception is then handed back through callbacks scheduled on the watchable thread.
 */
using System;
using System.Reactive.Subjects;
using System.Threading;

using Newtonsoft.Json.Linq;

using meldaTo;

using CyreTro.Os.App;
using CyreTro.MediaEndpoint;
using CyreTro.MediaEndpoint.Support;

using StreamingService.Airable;
using StreamingService.OAuth;

using Airable;
using Airable.MediaEndpoint;
using Airable.MediaEndpoint.V1;
                
namespace StreamingService
{
    public static class StreamingServiceAirableRadio
    {
        public const string kSupportedFirmware = "Davaar 87";

        /// <summary>
        /// kServiceId is the identifier given to the construction params and the endpoint, while
        /// kAirableServiceId goes to the capability watcher and as the second identifier of
        /// AirableBackedStreamingService.
        /// </summary>
        public const string kServiceId = "airable.radio";
        public const string kServiceName = "airable Radio";

        internal const string kAirableServiceId = "airable.radios";
        internal const string kAirableServiceEndpoint = "airable/radios";

        /// <summary>
        /// Returns a new owned service on each call; textProvider may be null and is passed
        /// straight to the default status localisation.
        /// </summary>
        public static IOwnedStreamingService Create(ILog log,
                                            IWatchableThread thread,
                                            AirableApiFactory airableApiFactory,
                                            IMediaEndpointPlaylistManager playlistManager,
                                            bool verboseHttpLogging,
                                            IObservable<IStandardRoom> observableRoom,
                                            ILocalisedTextProvider textProvider = null)
        {
            // Despite the k prefix these are locals, used only as the logo height target and the
            // optional logo creation wait handed to the watcher; the wait is left null here.
            int kProductImageLogoTargetMaxHeight = 10;
            TimeSpan? kProductImageLogoMaxCreationWaitTime = null;

            // This single watcher instance is passed to both the client adapter and the service
            // below, so capability changes seen by one are the ones the other uses.
            var deviceCapabilityWatcher =
                new AirableRadioDeviceCapabilityWatcher(log,
                                                        thread,
                                                        observableRoom,
                                                        SourceSelectionPolicies.RadioSourceRequired,
                                                        kAirableServiceId,
                                                        kProductImageLogoTargetMaxHeight,
                                                        kProductImageLogoMaxCreationWaitTime);

            IAirableClient airableClient =
                new AirableRadioClientAdapter(log,
                                              thread,
                                              airableApiFactory,
                                              deviceCapabilityWatcher);

            var localisation = new DefaultStreamingServiceStatusLocalisation(textProvider);

            // Login method None matches a factory that ignores the credentials and subscription it
            // is given, so endpoint creation depends only on values captured from Create.
            var parameters =
                new AirableBackedStreamingServiceConstructionParams(kServiceId, localisation)
            {
                ServiceLoginMethod = EPreferredLoginMethod.None,

                UsernamePasswordBackedEndpointFactory =
                    (credentials, subscription, ct, successCallback, failureCallback) =>
                        CreateEndpoint(log,
                                       thread,
                                       airableClient,
                                       verboseHttpLogging,
                                       ct,
                                       successCallback,
                                       failureCallback),
            };

            return new AirableBackedStreamingService(kServiceId,
                                                     kAirableServiceId,
                                                     log,
                                                     thread,
                                                     airableClient,
                                                     playlistManager,
                                                     parameters,
                                                     deviceCapabilityWatcher);
        }

        /// <summary>
        /// Builds the endpoint synchronously and reports the outcome only through the callbacks,
        /// never by return value or thrown exception.
        /// </summary>
        private static void CreateEndpoint(ILog log,
                                           IWatchableThread thread,
                                           IAirableClient airableClient,
                                           bool verboseHttpLogging,
                                           CancellationToken cancellationToken,
                                           Action<IProxyMediaEndpoint> successCallback,
                                           Action<Exception> failureCallback)
        {
            // Any exception while building the factories or the endpoint is caught and routed to
            // failureCallback instead of escaping to the caller.
            try
            {
                // Forwards its four arguments unchanged to the V1 datum factory, so the endpoint
                // gets a fresh datum factory for whatever tag manager and device it supplies.
                DatumFactoryFactory dff =
                    (tagManager,
                     deviceId,
                     treeSupport,
                     displayCover) =>
                        new AirableMediaDatumFactoryV1(tagManager,
                                             deviceId,
                                             treeSupport,
                                             displayCover);
                    
                // Yields null for every client and tag manager; the playlistManager passed to
                // Create goes to AirableBackedStreamingService instead.
                PlaylistManagerFactory pmf =
                    (client,
                     tagManager) =>
                        null;

                // RadioOnly restricts the endpoint to radio content, sharing the airableClient
                // built in Create.
                var endpoint =
                    new AirableMediaEndpoint(
                        log: log,
                        playlistManagerFactory: pmf,
                        serviceId: kServiceId,
                        serviceName: kServiceName,
                        airableClient: airableClient,
                        thread: thread,
                        options: EAirableEndpointOptions.RadioOnly,
                        datumFactoryFactory: dff);

                // Scheduling defers the callback onto the watchable thread, so the caller receives
                // the endpoint there rather than inline on the calling thread.
                thread.Schedule(() => successCallback(endpoint));
            }
            catch (Exception e)
            {
                thread.Schedule(() => failureCallback(e));
            }
		}
    }
}
